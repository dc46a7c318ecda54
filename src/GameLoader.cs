using Assets.Progress;
using Assets.ui;
using UnityEngine;

/// <summary>
/// The start: sits on the scene's Driver object, sets the start-up classes going in Awake and drives
/// the loading screen each frame.
/// </summary>
public class GameLoader : MonoBehaviour
{
    /// <summary>
    /// The object that runs the scripts' coroutines.
    /// </summary>
    public static GameLoader instance;

    void Awake()
    {
        // Set before anything starts a coroutine on it.
        instance = this;
        // InitPlatform first; InitMiniGame sets the licence text before LoadingUI shows it.
        InitPlatform.Init();
        InitMiniGame.Init();
        LoadingUI.Init();
        ApmFirstLoading.Init();
        new InitSuperLoveRecord().Init();
    }

    void Update()
    {
        LoadingUI.Update();
    }
}
