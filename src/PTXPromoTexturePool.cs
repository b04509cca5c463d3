using System.Collections.Generic;
using System.Linq;

using UnityEngine;

/// <summary>
/// A pool of reference counted sprites, looked up by name.
/// Sprites are counted up when requested from the pool and counted down when released;
/// sprites that are no longer referenced can then be removed from the pool.
/// </summary>
public class PTXPromoTexturePool
{
    /// <summary>
    /// m_pool maps names to counted sprites and m_textureDict is the reverse lookup used when
    /// releasing by sprite; adding or freeing a slot updates both.
    /// </summary>
    private Dictionary<string, PTXPromoRefCountedTexture> m_pool;
    private Dictionary<Sprite, string> m_textureDict;
    private int m_maxPoolSize;

    public PTXPromoTexturePool(int poolSize)
    {
        // The maximum is read only by PoolHasFreeSpace; AddResource does not check it.
        m_maxPoolSize = poolSize;
        m_pool = new Dictionary<string, PTXPromoRefCountedTexture>();
        m_textureDict = new Dictionary<Sprite, string>();
    }

    public void AddResource(string name, Sprite tex)
    {
        // Adding under an existing name replaces the entry, and its count starts again at zero.
        m_pool[name] = new PTXPromoRefCountedTexture(tex);
        m_textureDict[tex] = name;
    }

    public Sprite GetTextureFromResource(string name)
    {
        // Every call counts one more reference, so each must be paired with ReleaseResource. An
        // unknown name throws KeyNotFoundException.
        return m_pool[name].GetTexture();
    }

    /// <summary>
    /// Determines whether the specified resource is already loaded.
    /// </summary>
    /// <param name="texture">Texture.</param>
    public bool IsResourceLoaded(Sprite texture)
    {
        return m_textureDict.ContainsKey(texture);
    }

    /// <summary>
    /// Determines whether the specified resource is already loaded.
    /// </summary>
    /// <param name="name">Name.</param>
    public bool IsResourceLoaded(string name)
    {
        return m_pool.ContainsKey(name);
    }

    /// <summary>
    /// Removes the pooled resources which aren't referenced.
    /// </summary>
    public void CleanResourcesWithNoReferences()
    {
        if (m_pool != null && m_pool.Count > 0)
        {
            // The query is copied with ToList below because removing from the dictionary while
            // enumerating it would throw.
            var textures = from f in m_pool where f.Value.GetRefCount() == 0 select f;

            foreach (var texture in textures.ToList())
            {
                m_pool.Remove(texture.Key);
                m_textureDict.Remove(texture.Value.PeekTexture());
            }
        }
    }

    public List<string> GetResourcessWithNoReference()
    {
        List<string> names = new List<string>();
        var textures = from f in m_pool where f.Value.GetRefCount() == 0 select f;

        foreach (var texture in textures)
        {
            names.Add(texture.Key);
        }

        return names;
    }


    /// <summary>
    /// Frees up pool slot by removing an object. Could safely replace with only accessing by name
    /// </summary>
    /// <returns><c>true</c> if cleared slot otherwise <c>false</c>.</returns>
    /// <param name="name">The name of the texture.</param>
    public bool FreeUpPoolSlot(string name)
    {
        if (m_pool.ContainsKey(name))
        {
            // The sprite is read before removal so its reverse entry can be dropped too. The slot
            // is freed whatever its reference count.
            Sprite sprite = m_pool[name].PeekTexture();
            m_pool.Remove(name);
            m_textureDict.Remove(sprite);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Pools the has free space.
    /// </summary>
    /// <returns><c>true</c> if this instance pool has free space; otherwise, <c>false</c>.</returns>
    public bool PoolHasFreeSpace()
    {
        // True while the entry count is below the maximum; a maximum of zero or less never has
        // space.
        return (m_maxPoolSize - m_pool.Count > 0) ? true : false;
    }

    /// <summary>
    /// Releases the resource which removes our fefrence to the texture(s).
    /// </summary>
    /// <param name="texture">Texture.</param>
    public void ReleaseResource(Sprite texture)
    {
        if (texture != null)
        {
            // A null sprite is ignored; a sprite that was never added throws KeyNotFoundException.
            string name = m_textureDict[texture];
            m_pool[name].DecrementRefCount();
        }
    }
}

/// <summary>
/// Provides basic reference counting for texutres.
/// </summary>
public class PTXPromoRefCountedTexture
{
    /// <summary>
    /// Instantiates a new instance of the <see cref="PTXPromoRefCountedTexture"/> class.
    /// </summary>
    /// <param name="tex">A Texture</param>
    public PTXPromoRefCountedTexture(Sprite tex)
    {
        m_texture = tex;
    }

    /// <summary>
    /// the release function which doesn't get the texture as get does.
    /// </summary>
    public void DecrementRefCount()
    {
        // Changes only the count, never which sprite is held.
        m_refCount--;
    }
	/// <summary>
	/// Gets the buffered texture.
	/// </summary>
	/// <returns>The buffered texture.</returns>
	public Sprite PeekTexture ()
	{
		return m_texture;
	}

	/// <summary>
    /// Increments the reference count and gets the texture.
    /// </summary>
    public Sprite GetTexture()
    {
        // A new wrapper starts at zero, so the first GetTexture makes the count one.
        ++m_refCount;
        return m_texture;
    }

    /// <summary>
    /// Gets reference count.
    /// </summary>
    /// <returns>An int of the number of places the texture is being used</returns>
    public int GetRefCount()
    {
        return m_refCount;
    }
    
    private Sprite m_texture;
    private int m_refCount;
}
