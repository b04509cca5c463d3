/*
 * Keeps a list of per-device button mappings and the name of the current device, and converts both
 * to and from JSON-style dictionaries. CurrentController resolves the name lazily. SetController
 * adds a mapping when the name is not yet listed, and that mapping comes from
 * _GetControllerDefaultSetting. That method loads preset JSON at most once, matches the device
 * name against each preset's "_model" list, and falls back to fixed layouts when nothing matches.
 * Building or loading a mapping also rewrites the shared ActiveController.buttonData labels.
 * SaveJSON and LoadJSON round-trip the current name and the whole list.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using InControl;

/// <summary>
/// Default controller mapping:
/// A => InputControlType.Action1
/// B => InputControlType.Action2
/// X => InputControlType.Action3
/// Y => InputControlType.Action4
/// L1 => InputControlType.LeftBumper
/// L2 => InputControlType.LeftTrigger
/// R1 => InputControlType.RightBumper
/// R2 => InputControlType.RightTrigger
/// </summary>
public class ControllerConfig
{
	/// <summary>
	/// Last preset dictionary matched by _GetControllerDefaultSetting. It is static, so every
	/// instance shares it, and it keeps its previous value when a lookup falls back to a fixed
	/// layout.
	/// </summary>
	public static Dictionary<string, object> mapping = null;

	/// <summary>
	/// Name that CurrentController resolves. It starts as "non-device" and may name a device that
	/// has no list entry yet.
	/// </summary>
	private string mCurrentControllerName;

	/// <summary>
	/// Reused by SaveJSON and cleared on each call, so every call returns this same dictionary
	/// object, overwriting what an earlier caller received.
	/// </summary>
	private Dictionary<string, object> mRawData;
	/// <summary>
	/// Cached "Android" section of the preset JSON. While it is null, each new default mapping
	/// retries loading the text.
	/// </summary>
	private Dictionary<string, object> mControllerData;

	/// <summary>
	/// Cached lookup result for CurrentController; it is refreshed only when null or when its name
	/// differs from mCurrentControllerName.
	/// </summary>
	private GameController mCurrentController;
	private static ControllerConfig mInstance;
	private List<GameController> mListController = new List<GameController>();
	/// <summary>
	/// No mapping is built here; the first read of CurrentController builds the "non-device" entry.
	/// </summary>
	public ControllerConfig()
	{
		mCurrentControllerName = "non-device";
		mListController = new List<GameController>();
	}

	public string FILE_PATH
	{
		get
		{
			return Application.persistentDataPath + "/controller.txt";
		}
	}

	/// <summary>
	/// After SetController("Pad A"), the cached "non-device" controller no longer matches the name,
	/// so the next read re-resolves. Because SetController guarantees a list entry, GetController
	/// then finds one. If LoadJSON replaces the list but keeps the same name, the old cached object
	/// is still returned.
	/// </summary>
	public GameController CurrentController
	{
		get
		{
			if (mCurrentController == null || mCurrentController.Name != mCurrentControllerName)
			{
				SetController(mCurrentControllerName);
				mCurrentController = GetController(mCurrentControllerName);
			}
			return mCurrentController;
		}
	}

	/// <summary>
	/// Does not construct an instance; it takes AccountManager's and, if that is null, retries on
	/// the next read.
	/// </summary>
	public static ControllerConfig Instance
	{
		get
		{
			if (mInstance == null)
			{
				mInstance = AccountManager.Instance.ControllerConfigManager;
			}
			return mInstance;
		}
	}

	/// <summary>
	/// An existing entry, including one restored by LoadJSON, is kept as it is. The name switch
	/// alone makes CurrentController pick up the change.
	/// </summary>
	public void SetController(string deviceName)
	{
		PhoenixDebug.Log("CONTROL", "SetController() to " + deviceName);
		if (GetController(deviceName) == null)
		{
			mListController.Add(_GetControllerDefaultSetting(deviceName));
		}
		mCurrentControllerName = deviceName;
	}

	/// <summary>
	/// Linear search returning the first exact, case-sensitive name match, or null.
	/// </summary>
	public GameController GetController(string deviceName)
	{
		for (int i = 0, count = mListController.Count; i < count; ++i)
		{
			if (mListController[i].Name == deviceName)
			{
				return mListController[i];
			}
		}
		return null;
	}

	private GameController _GetControllerDefaultSetting(string deviceName)
	{
		GameController newController = new GameController(deviceName);
		// The load runs once and is cached only if parsing produced a dictionary.
		if (mControllerData == null)
		{
			string dataText = string.Empty;
			// An override file under the settings path takes precedence over the built-in
			// Resources asset.
			if (File.Exists(GameConfigs.SETTING_PATH + "/updated_controller_mapping.txt"))
			{
				dataText = File.ReadAllText(GameConfigs.SETTING_PATH + "/updated_controller_mapping.txt");
			}
			else
			{
				TextAsset controllerMapConfigFile = Resources.Load("Configs/controller_mapping") as TextAsset;
				// With no override file, the Resources asset must exist, or reading .text throws.
				dataText = controllerMapConfigFile.text;
			}
			if (!string.IsNullOrEmpty(dataText))
			{
				// The cast requires the top-level JSON value to be an object.
				mControllerData = (Dictionary<string, object>)MiniJSON.Json.Deserialize(dataText);
			}
			if(mControllerData != null){
				// Only the "Android" section is kept. Each of its values is a preset, and the key
				// must exist or the lookup throws.
				mControllerData = (Dictionary<string, object>)mControllerData["Android"];
			}
		}

		bool foundConfigMapping = false;

		// Empty or unreadable preset text leaves mControllerData null, and then no model matches.
		if (mControllerData != null)
		foreach(KeyValuePair<string, object> curPair in mControllerData)
		{

			Dictionary<string, object> preset = (Dictionary<string,object>)curPair.Value;

		    // Example: "_model" = "Pad A | Pad B" splits into "Pad A " and " Pad B". After
		    // trimming, a device named "Pad B" matches, and the comparison is exact and
		    // case-sensitive.
		    string[] mapModels = preset["_model"].ToString().Split('|');
		    for (int i = 0; i < mapModels.Length; i++)
		    {
		        if (mapModels[i].Trim().Equals(deviceName))
		        {
		             PhoenixDebug.LogErrorFormat("CONTROL", "Found mapping preset for \"{0}\".", deviceName); 
		            foundConfigMapping = true;

		            // Every matching preset is applied in turn, so when several presets list the
		            // same model, the last one enumerated wins, both here and in newController.
		            mapping = preset;
		            
		            // Clearing first makes the preset's labels, added by newController.LoadJSON,
		            // replace those of the previously configured device.
		            ActiveController.buttonData.Clear();
		            ActiveController.buttonData.Add("Name", deviceName);
		            newController.LoadJSON(preset);
		            ActiveController.PrintControllerMapping();
		        }
		    }
		}

		// Check if configs controller_mapping.txt contains deviceName or not 
		if (!foundConfigMapping)
		{
			// The exact name "Unknown Device" gets a Button0/Button1/Button13/Button2 face layout.
			// Any other unmatched name gets Action1–Action4. Both layouts bind the shoulders and
			// triggers the same way.
			if (deviceName.Equals("Unknown Device")){
				PhoenixDebug.LogError("CONTROL", "Using preset for \"Unknown Device\".");
				newController.A = InputControlType.Button0;
				newController.B = InputControlType.Button1;
				newController.X = InputControlType.Button13;
				newController.Y = InputControlType.Button2;
				newController.L1 = InputControlType.LeftBumper;
				newController.L2 = InputControlType.LeftTrigger;
				newController.R1 = InputControlType.RightBumper;
				newController.R2 = InputControlType.RightTrigger;

				ActiveController.buttonData.Clear();
		        ActiveController.buttonData.Add("Name", deviceName);
				// Records the label for each bound control in the shared ActiveController mapping.
				ActiveController.AddMappingWithName(InputControlType.Button0, "A");
				ActiveController.AddMappingWithName(InputControlType.Button1, "B");
				ActiveController.AddMappingWithName(InputControlType.Button13, "X");
				ActiveController.AddMappingWithName(InputControlType.Button2, "Y");
				ActiveController.AddMappingWithName(InputControlType.LeftBumper, "L1");
				ActiveController.AddMappingWithName(InputControlType.LeftTrigger, "L2");
		        ActiveController.AddMappingWithName(InputControlType.RightBumper, "R1");
		        ActiveController.AddMappingWithName(InputControlType.RightTrigger, "R2");
			} else {
				PhoenixDebug.LogError("CONTROL", "No controller preset found, will use default mapping.");
				newController.A = InputControlType.Action1;
				newController.B = InputControlType.Action2;
				newController.X = InputControlType.Action3;
				newController.Y = InputControlType.Action4;
				newController.L1 = InputControlType.LeftBumper;
				newController.L2 = InputControlType.LeftTrigger;
				newController.R1 = InputControlType.RightBumper;
				newController.R2 = InputControlType.RightTrigger;

				ActiveController.buttonData.Clear();
		        ActiveController.buttonData.Add("Name", deviceName);
				ActiveController.AddMappingWithName(InputControlType.Action1, "A");
				ActiveController.AddMappingWithName(InputControlType.Action2, "B");
				ActiveController.AddMappingWithName(InputControlType.Action3, "X");
				ActiveController.AddMappingWithName(InputControlType.Action4, "Y");
				ActiveController.AddMappingWithName(InputControlType.LeftBumper, "L1");
				ActiveController.AddMappingWithName(InputControlType.LeftTrigger, "L2");
		        ActiveController.AddMappingWithName(InputControlType.RightBumper, "R1");
		        ActiveController.AddMappingWithName(InputControlType.RightTrigger, "R2");
			}
		}

		return newController;
	}

	/// <summary>
	/// Produces {"CurrentControllerName": name, "ListController": [one dictionary per controller,
	/// in list order]}, the shape LoadJSON reads.
	/// </summary>
	public Dictionary<string, object> SaveJSON()
	{
		if (mRawData == null)
		{
			mRawData = new Dictionary<string, object>();
		}

		mRawData.Clear();

		mRawData["CurrentControllerName"] = mCurrentControllerName;

		List<object> listController = new List<object>();
		for (int i = 0, count = mListController.Count; i < count; ++i)
		{
			listController.Add(mListController[i].SaveJSON());
		}

		mRawData["ListController"] = listController;

		return mRawData;
	}

	/// <summary>
	/// A null argument is ignored, and a missing key leaves that part of the state unchanged. A
	/// present list replaces the current list entirely.
	/// </summary>
	public void LoadJSON(Dictionary<string, object> data)
	{
		if (data == null)
		{
			return;
		}

		if (data.ContainsKey("CurrentControllerName"))
		{
			mCurrentControllerName = data["CurrentControllerName"].ToString();
		}

		if (data.ContainsKey("ListController"))
		{
			// Expects a list whose items are dictionaries, as MiniJSON produces; any other shape
			// fails the cast.
			List<object> listCtrlJSON = (List<object>)data["ListController"];
			int count = listCtrlJSON.Count;
			// Only the index of the last "non-device" entry survives the loop.
			int indexToRemove = -1;
			mListController.Clear();
			for (int i = 0; i < count; ++i)
			{
				// Each entry's LoadJSON adds its labels to ActiveController.buttonData, which is
				// not cleared here.
				mListController.Add(new GameController((Dictionary<string, object>)listCtrlJSON[i]));
				if (mListController[i].Name == "non-device")
				{
					indexToRemove = i;
				}
			}

			// Clear one device that default is 'non-device'
			if (count >= 2 && indexToRemove >= 0)
			{
				// Example: ["non-device", "Pad A"] has count 2 and index 0, leaving ["Pad A"]. A
				// lone "non-device" entry is kept, and only one entry is ever removed.
				mListController.RemoveAt(indexToRemove);
			}
		}
	}

	public class GameController
	{

		/// <summary>
		/// Buttons stay at InputControlType value 0 until assigned.
		/// </summary>
		public GameController(string name)
		{
			Name = name;
		}

		/// <summary>
		/// If the dictionary has no "Name", Name stays null and GetController can never match this
		/// entry.
		/// </summary>
		public GameController(Dictionary<string, object> jsonData)
		{
			LoadJSON(jsonData);
		}

		public string Name
		{
			get;
			set;
		}
		public InputControlType A
		{
			get;
			set;
		}
		public InputControlType B
		{
			get;
			set;
		}
		public InputControlType C
		{
			get;
			set;
		}
		public InputControlType X
		{
			get;
			set;
		}
		public InputControlType Y
		{
			get;
			set;
		}
		public InputControlType Z
		{
			get;
			set;
		}
		public InputControlType L1
		{
			get;
			set;
		}
		public InputControlType L2
		{
			get;
			set;
		}
		public InputControlType R1
		{
			get;
			set;
		}
		public InputControlType R2
		{
			get;
			set;
		}
		/// <summary>
		/// Persisted under the key "InvertY".
		/// </summary>
		public bool IsReverseY
		{
			get;
			set;
		}

		/// <summary>
		/// Buttons are written as "&lt;int&gt;,&lt;label&gt;", the form LoadJSON and the presets use, and an
		/// empty or null Name as "". InvertY is the key for IsReverseY.
		/// </summary>
		public Dictionary<string, object> SaveJSON()
		{
			return new Dictionary<string, object>()
			{
				{"Name", (!string.IsNullOrEmpty(Name)) ? Name : string.Empty},
				{"A", (int)A + "," + ActiveController.GetButtonNameFromID((int)A)},
				{"B", (int)B + "," + ActiveController.GetButtonNameFromID((int)B)},
				{"X", (int)X + "," + ActiveController.GetButtonNameFromID((int)X)},
				{"Y", (int)Y + "," + ActiveController.GetButtonNameFromID((int)Y)},
				{"L1", (int)L1 + "," + ActiveController.GetButtonNameFromID((int)L1)},
				{"L2", (int)L2 + "," + ActiveController.GetButtonNameFromID((int)L2)},
				{"R1", (int)R1 + "," + ActiveController.GetButtonNameFromID((int)R1)},
				{"R2", (int)R2 + "," + ActiveController.GetButtonNameFromID((int)R2)},
				{"InvertY", IsReverseY}
			};
		}

		/// <summary>
		/// Each button value is "&lt;id&gt;,&lt;label&gt;"; "5,Jump" sets the button to
		/// (InputControlType)5 and adds "5"→"Jump" to ActiveController.buttonData. A value without
		/// a comma throws IndexOutOfRangeException, and a non-numeric id throws FormatException. An
		/// absent button key leaves that property unchanged.
		/// </summary>
		public void LoadJSON(Dictionary<string, object> jsonData)
		{
			if (jsonData.ContainsKey("Name"))
			{
				Name = jsonData["Name"].ToString();
			}

			if (jsonData.ContainsKey("A"))
			{
				A = (InputControlType)int.Parse(jsonData["A"].ToString().Split(',')[0]);
				ActiveController.buttonData.Add(jsonData["A"].ToString().Split(',')[0], jsonData["A"].ToString().Split(',')[1]);
			}

			if (jsonData.ContainsKey("B"))
			{
				B = (InputControlType)int.Parse(jsonData["B"].ToString().Split(',')[0]);
				ActiveController.buttonData.Add(jsonData["B"].ToString().Split(',')[0], jsonData["B"].ToString().Split(',')[1]);
			}

			if (jsonData.ContainsKey("X"))
			{
				X = (InputControlType)int.Parse(jsonData["X"].ToString().Split(',')[0]);
				ActiveController.buttonData.Add(jsonData["X"].ToString().Split(',')[0], jsonData["X"].ToString().Split(',')[1]);
			}

			if (jsonData.ContainsKey("Y"))
			{
				Y = (InputControlType)int.Parse(jsonData["Y"].ToString().Split(',')[0]);
				ActiveController.buttonData.Add(jsonData["Y"].ToString().Split(',')[0], jsonData["Y"].ToString().Split(',')[1]);
			}

			if (jsonData.ContainsKey("L1"))
			{
				L1 = (InputControlType)int.Parse(jsonData["L1"].ToString().Split(',')[0]);
				ActiveController.buttonData.Add(jsonData["L1"].ToString().Split(',')[0], jsonData["L1"].ToString().Split(',')[1]);
			}

			if (jsonData.ContainsKey("L2"))
			{
				L2 = (InputControlType)int.Parse(jsonData["L2"].ToString().Split(',')[0]);
				ActiveController.buttonData.Add(jsonData["L2"].ToString().Split(',')[0], jsonData["L2"].ToString().Split(',')[1]);
			}

			if (jsonData.ContainsKey("R1"))
			{
				R1 = (InputControlType)int.Parse(jsonData["R1"].ToString().Split(',')[0]);
				ActiveController.buttonData.Add(jsonData["R1"].ToString().Split(',')[0], jsonData["R1"].ToString().Split(',')[1]);
			}

			if (jsonData.ContainsKey("R2"))
			{
				R2 = (InputControlType)int.Parse(jsonData["R2"].ToString().Split(',')[0]);
				ActiveController.buttonData.Add(jsonData["R2"].ToString().Split(',')[0], jsonData["R2"].ToString().Split(',')[1]);
			}

			if (jsonData.ContainsKey("InvertY"))
			{
				// bool.Parse accepts "True"/"false" in any letter case, which covers a boolean
				// that MiniJSON returns and ToString turns into "True".
				IsReverseY = bool.Parse(jsonData["InvertY"].ToString());
			}
			else
			{
				IsReverseY = false;
			}
		}
	}

}
