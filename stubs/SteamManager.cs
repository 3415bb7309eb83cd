// Stand-in for Steamworks.NET's SteamManager script: starts the in-memory Steam client and pumps its callbacks once a frame.
using Steamworks;
using UnityEngine;

/// <summary>
/// As in Steamworks.NET, the first read of Initialized creates a "SteamManager" GameObject with
/// this component when none exists; a SteamManager already in the scene is used instead.
/// </summary>
public class SteamManager : MonoBehaviour
{
    private static SteamManager s_instance;
    private bool m_bInitialized;

    private static SteamManager Instance
    {
        get
        {
            if (s_instance == null)
            {
                return new GameObject("SteamManager").AddComponent<SteamManager>();
            }
            return s_instance;
        }
    }

    /// <summary>True unless the setting STEAM_NOT_RUNNING said Steam was not running when this manager woke.</summary>
    public static bool Initialized => Instance.m_bInitialized;

    private void Awake()
    {
        // A second SteamManager stays idle: the first one owns the client.
        if (s_instance != null)
        {
            return;
        }

        s_instance = this;
        m_bInitialized = SteamAPI.Init();
        if (!m_bInitialized)
        {
            Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed: Steam is not running.");
        }
    }

    private void OnDestroy()
    {
        if (s_instance == this)
        {
            s_instance = null;
        }
    }

    private void Update()
    {
        if (s_instance != this || !m_bInitialized)
        {
            return;
        }

        SteamAPI.RunCallbacks();
    }
}
