using UnityEngine;

namespace MyClasses
{
    // Thuc hien chuc nang Show Scene tu man hinh Start.
    public class MyUGUIStart : MonoBehaviour
    {
        // Man hinh mac dinh.
        public MyUGUIManager.ESceneID mDefaultScene;

        // Man hinh phu mac dinh, neu co.
        public MyUGUIManager.EPanelID mDefaultPanel;

        // Thoi gian truoc khi Show mac dinh.
        public float mDelayTime;
        
        // Trang thai da Start.
        private static bool mIsStarted = false;

        private void Start()
        {
            // With a zero delay the scene is shown in Start, before any Update. Any other delay is
            // counted down in Update, and a negative delay shows the scene on the first frame.
            if (!mIsStarted && mDelayTime == 0)
            {
                _ShowDefaultScene();
            }
        }

        private void Update()
        {
            if (!mIsStarted)
            {
                float deltaTime = Time.deltaTime;
                mDelayTime -= deltaTime;
                if (mDelayTime <= 0)
                {
                    _ShowDefaultScene();
                }
            }
        }

        // Show mac dinh.
        private void _ShowDefaultScene()
        {
            // mIsStarted is static, so once any instance has shown the default scene, later
            // instances never show it again.
            mIsStarted = true;
            MyUGUIManager.Instance.ShowScene(mDefaultScene, mDefaultPanel);
        }
    }
}
