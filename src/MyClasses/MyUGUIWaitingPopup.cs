using System;
using UnityEngine;
using UnityEngine.UI;

namespace MyClasses
{
    // Thuoc ve UGUI Manager De phuc vu giao dien cho Test.
    public class MyUGUIWaitingPopup
    {
        // Root cua Popup.
        private GameObject mRoot;

        // Set Root.
        public GameObject Root
        {
            set { mRoot = value; }
            get { return mRoot; }
        }

        // Fake cau truc cac object nham test cac phuong thuc.
        public void FakeStructure()
        {
            // Without a root nothing is built. Show and Hide also do nothing until a root is set.
            if (mRoot != null)
            {
                // Dim
                GameObject aDim = new GameObject("Dim");
                // Passing false to SetParent keeps the local transform values instead of the world
                // position.
                aDim.transform.SetParent(mRoot.transform, false);
                aDim.AddComponent<Image>();

                // Types
                GameObject sTypes = new GameObject("Types");
                sTypes.transform.SetParent(mRoot.transform, false);

                // Create Type objects
                int aCount = Enum.GetNames(typeof(MyUGUIManager.EWaitingPopupID)).Length;
                // This builds one inactive child per EWaitingPopupID, named by the enum value's
                // ToString, so Show can match children by name.
                for (int i = 0; i < aCount; i++)
                {
                    GameObject sType = new GameObject(Enum.GetValues(typeof(MyUGUIManager.EWaitingPopupID)).GetValue(i).ToString());
                    sType.transform.SetParent(sTypes.transform, false);
                    sType.SetActive(false);
                }
            }
        }

        // Show Type theo ID.
        public void Show(MyUGUIManager.EWaitingPopupID popupID)
        {
            if (mRoot != null)
            {
                // Tim doi tuong cha chua cac Types
                GameObject aTypes = MyUtilities.FindChildObject(mRoot, "Types");
                // If no Types child is found, the root is still activated and shows only the dim.
                if (aTypes != null)
                {
                    GameObject aType = null;
                    int aCount = aTypes.transform.childCount;
                    for (int i = 0; i < aCount; i++)
                    {
                        aType = aTypes.transform.GetChild(i).gameObject;

                        // De Show Type tuong ung.
                        aType.SetActive(aType.name.Equals(popupID.ToString()));
                    }
                }

                // De Show Dim.
                mRoot.SetActive(true);
            }
        }

        // Hide Popup.
        public void Hide()
        {
            if (mRoot != null)
            {
                mRoot.SetActive(false);
            }
        }

    }
}
