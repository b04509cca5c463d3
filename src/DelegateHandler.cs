/*
 * Lets a registration function hand a C# string callback plus a static forwarder to its caller.
 * The forwarder only queues each call, and Update drains the queue on Unity's main thread, so
 * callback bodies run during a frame update. The queue is static, locked on itself, and created in
 * Awake.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using AOT;

public class DelegateHandler : MonoBehaviour
{
    static List<Delegate> m_ListNeedCall;
    static Queue<Action> m_acctionNeedRun;
    List<Delegate> m_DelegateHandlePreventGCList;

    static DelegateHandler instance;
    public static DelegateHandler Instance { get { return instance; } }
    public delegate void InputStringDelegate(string str);
    public delegate void InputManagedStringDelegate(InputStringDelegate fnc, string str);
    static InputManagedStringDelegate axx;
    /// <summary>
    /// May run on any caller's thread. The closure defers fnc(str) to Update. Locking a queue that
    /// Awake has not created yet throws.
    /// </summary>
    [MonoPInvokeCallback(typeof(InputManagedStringDelegate))]
    static void InputStringDelegateInManagedCode(DelegateHandler.InputStringDelegate fnc, string str)
    {
        lock (m_acctionNeedRun)
        {
            m_acctionNeedRun.Enqueue(() =>
            {
                fnc(str);
            });

        }
    }
    public bool AddCallBack(Action<InputStringDelegate, InputManagedStringDelegate> funcCPP, InputStringDelegate funcCS)
    {
        // Both delegates stay referenced in this list, which keeps the garbage collector from
        // reclaiming them while they may still be invoked.
        m_DelegateHandlePreventGCList.Add(funcCPP);
        m_DelegateHandlePreventGCList.Add(funcCS);
        funcCPP(funcCS, InputStringDelegateInManagedCode);
        return true;
    }

    void Awake()
    {
        instance = this;
        m_ListNeedCall = new List<Delegate>();
        m_acctionNeedRun = new Queue<Action>();
        m_DelegateHandlePreventGCList = new List<Delegate>();
    }

    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (m_acctionNeedRun.Count > 0)
        {
            // Actions run while the lock is held, so a callback arriving mid-drain waits until the
            // queue is empty. An action that throws ends the drain and leaves the rest queued for
            // the next frame.
            lock (m_acctionNeedRun)
            {
                PhoenixDebug.Log("Delegate Update run queue");
                while (m_acctionNeedRun.Count > 0)
                {
                    Action action = m_acctionNeedRun.Dequeue();
                    action();
                }
            }
        }
    }

    void OnDestroy()
    {
        m_ListNeedCall.Clear();
        m_acctionNeedRun.Clear();
        m_DelegateHandlePreventGCList.Clear();
    }
}
