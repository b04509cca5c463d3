/*
 * Zenject installer that registers the game core's managers with the container. Each is resolved
 * from the gameCore prefab as a single instance, and ISceneController is served by
 * SceneController. gameCore must be assigned before bindings install, because every binding and
 * the last line read it.
 */
using UnityEngine;
using UnityEngine.UI;
using CaldeZa;
using MyClasses;
using Zenject;

public class PhoenixInstaller : MonoInstaller<PhoenixInstaller>
{
    public GameObject gameCore;

    public override void InstallBindings()
    {
        //Bind the needed object for use in in the game, use single so there will only 1 object in 1 scene
        Container.Bind<NetworkManager>().FromPrefab(gameCore).AsSingle();
        Container.Bind<AccountManager>().FromPrefab(gameCore).AsSingle();
        Container.Bind<GameManager> ().FromPrefab(gameCore).AsSingle();
        Container.Bind<ISceneController> ().To<SceneController>().FromPrefab(gameCore).AsSingle();
        Container.Bind<AudioController> ().FromPrefab(gameCore).AsSingle();
        Container.Bind<AdsManager> ().FromPrefab(gameCore).AsSingle();
        Container.Bind<AnalyticsManager>().FromPrefab(gameCore).AsSingle();
        Container.Bind<GameInputController> ().FromPrefab(gameCore).AsSingle();
        Container.Bind<PhoenixSDK> ().FromPrefab(gameCore).AsSingle();
        Container.Bind<SaveManager> ().FromPrefab(gameCore).AsSingle();
        Container.Bind<CloudSaveManager> ().FromPrefab(gameCore).AsSingle();
        Container.Bind<FacebookManager> ().FromPrefab(gameCore).AsSingle();
        Container.Bind<WebviewManager> ().FromPrefab(gameCore).AsSingle();
        Container.Bind<IAPManager>().FromPrefab(gameCore).AsSingle();
        Container.Bind<PushNotificationManager> ().FromPrefab(gameCore).AsSingle();
        // Once the bindings are registered, this switches off the GameInputController component on
        // the object gameCore refers to.
        gameCore.GetComponent<GameInputController>().enabled = false;
    }
}
