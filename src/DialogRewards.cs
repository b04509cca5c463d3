/*
 * Builds one button for each entry in the button config that the in-game ads feature provides as
 * JSON. Each button gets a localized label and a sprite loaded from Resources, and its click is
 * forwarded to the feature by index.
 */
using System.Collections.Generic;
using MiniJSON;
using MyClasses;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DialogRewards : BaseGameDialog
{
    private InGameAdsFeature inGameAdsFeature;

    [SerializeField]
    private GameObject prefabButton;

    [SerializeField]
    private GameObject listButtons;

    public override void OnLoaded(string data)
    {
        base.OnLoaded(data);
        // The feature is looked up in the scene only once, then cached.
        if (inGameAdsFeature == null)
        {
            inGameAdsFeature = UnityEngine.Object.FindObjectOfType<InGameAdsFeature>();
        }
        UnityEngine.Debug.LogError(data);
        Dictionary<string, object> config = Json.Deserialize(inGameAdsFeature.GetConfigButtons()) as Dictionary<string, object>;
        // Keys are read as "0" up to Count−1. Each value is split at commas: the first part is a
        // localization key and the second is a Resources sprite path.
        for (int i = 0; i < config.Count; i++)
        {
            GameObject button = UnityEngine.Object.Instantiate(prefabButton, listButtons.transform);
            string[] entry = (config[i.ToString()] as string).Split(',');
            button.GetComponentInChildren<Text>().text = MyLocalizationManager.LoadKey(entry[0]);
            button.transform.GetComponentInChildren<Button>().transform.Find("Image").GetComponent<Image>().sprite = UnityEngine.Resources.Load<Sprite>(entry[1]);
            // Each closure captures its own copy of the index. Without the copy, all buttons would
            // share the loop variable, which ends at config.Count.
            int pos = i;
            button.GetComponentInChildren<Button>().onClick.AddListener(delegate
            {
                OnButtonClick(pos);
            });
        }
    }

    public void OnButtonClick(int pos)
    {
        inGameAdsFeature.OnButtonClick(pos);
    }

    public void OnGetInfoClick()
    {
        GameManager.CreateConfirmationDialog(string.Empty, MyLocalizationManager.LoadKey("_DIALOG_REWARDS_NOTES_CONTENT"), showHeader: false);
    }
}
