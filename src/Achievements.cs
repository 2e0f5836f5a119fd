/*
 * Connects the game to Steamworks through ManagedSteam and exposes static calls to unlock or reset
 * achievements. The first instance to run Start initializes the shared Steam handle, keeps itself
 * alive across scene loads, subscribes to stat callbacks and requests the player's current stats.
 * Until a matching UserStatsReceived arrives with an OK result, ResetAchievements and
 * UnlockAchievement do nothing. Update pumps the handle every frame, and the handle is released on
 * quit or when the owning instance is destroyed.
 */
using UnityEngine;
using ManagedSteam;
using ManagedSteam.Exceptions;
using ManagedSteam.CallbackStructures;

public class Achievements : MonoBehaviour
{
    /// <summary>
    /// Static, so the gate is shared by the static achievement calls. It turns true only in
    /// StatsReceived and is never cleared here.
    /// </summary>
    static bool stats_received = false; // stat and achievements are loaded
    string message;
    /// <summary>
    /// The static handle outlives any one component, so scene reloads reuse it. It is null before
    /// initialization, after a failed initialization and after ReleaseSteam.
    /// </summary>
    public static Steam steam { get; private set; }
    
	public static void ResetAchievements()
    {
		// Calls made before the stats download are dropped, not queued, so an early unlock is
		// lost.
		if (!stats_received)
			return;
		
		IStats stats = steam.Stats;
		stats.ResetAllStats(true);
        stats.StoreStats();
    }
	
	public static void UnlockAchievement(string name)
    {
		if (!stats_received)
			return;
		
		IStats stats = steam.Stats;
		bool achieved;
		// The unlock is written only when GetAchievement succeeds for this name; the achieved
		// value is not checked, so an already unlocked achievement is set and stored again.
		if (stats.GetAchievement(name, out achieved))
        {
			stats.SetAchievement(name);
			stats.StoreStats();
		}
	}
	
    void Start()
    {
        bool failed = false;

        // Steamworks is set up once. An instance started after that (the scene loaded again) leaves
        // the handle to the first one: it neither pumps nor releases it.
        if (steam != null)
        {
            // Disabling this duplicate stops its Update and makes its OnDestroy skip ReleaseSteam,
            // so it cannot free the handle owned by the first instance.
            enabled = false;
            return;
        }

        try
        {
            steam = Steam.Initialize();
        }
        catch (AlreadyLoadedException e)
        {

            message = "The native dll is already loaded, this should not happen if ReleaseManagedResources is used and Steam.Initialize() is only called once.";
            World.logger.WriteLine(message);
            World.logger.WriteLine(e.Message);
            failed = true;
        }
        catch (SteamInitializeFailedException e)
        {
            message = "Could not initialize the native Steamworks API. This is usually caused by a missing steam_appid.txt file or if the Steam client is not running.";
            World.logger.WriteLine(message);
            World.logger.WriteLine(e.Message);
            failed = true;
        }
        catch (SteamInterfaceInitializeFailedException e)
        {
            message = "Could not initialize the wanted versions of the Steamworks API. Make sure that you have the correct Steamworks SDK version. See the documentation for more info.";
            World.logger.WriteLine(message);
            World.logger.WriteLine(e.Message);
            failed = true;
        }
        catch (System.DllNotFoundException e)
        {
            message = "Could not load a dll file. Make sure that the steam_api.dll/libsteam_api.dylib file is placed at the correct location. See the documentation for more info.";
            World.logger.WriteLine(message);
            World.logger.WriteLine(e.Message);
            failed = true;
        }

        if (failed)
        {
            // Leaving the handle null lets a later Start try initialization again, and keeps
            // stats_received false so the static calls stay no-ops.
            steam = null;
            return;
        }
        message = "Steamworks initialized and ready to use.";
	
        DontDestroyOnLoad(this);

        steam.ExceptionThrown += SteamException;

        // The stat handlers are attached before RequestCurrentStats, so the reply reaches
        // StatsReceived when Update pumps callbacks.
        IStats stats = steam.Stats;
        stats.UserStatsReceived += StatsReceived;
        stats.UserStatsStored += StatsStored;
        stats.RequestCurrentStats(); // Download our own stats
    }
  
	void StatsReceived(UserStatsReceived callback)
	{
		// Callbacks carrying another game's ID are ignored.
		if (callback.GameID != steam.AppID)
			return;
		
		if (callback.Result != SteamTypes.Result.OK)
		{
			World.logger.WriteLine("Failed to download stats.");
			
			return;
		}
		
		stats_received  = true;
	}
	
	void StatsStored(UserStatsStored callback)
	{
		if (callback.GameID != steam.AppID)
			return;
		
		if (callback.Result == SteamTypes.Result.OK)
		{
			World.logger.WriteLine("Stats saved to the server successfully.");
		}
		else
		{
			World.logger.WriteLine("Failed to save stats to the server.");
		}
	}

    void OverlayStateChanged(GameOverlayActivated callback)
    {
        if (callback.Active)
        {
            World.logger.WriteLine("Overlay shown");
        }
        else
        {
            World.logger.WriteLine("Overlay closed");
        }
    }

    void SteamException(System.Exception exception)
    {
        World.logger.WriteLine(exception.GetType().Name + ": " + exception.Message + "\n" + exception.StackTrace);
    }

    void Update()
    {
        if (steam != null)
        {
            steam.Update();
        }
    }

    void OnGUI()
    {
    }

    void OnDestroy()
    {
        // Only an enabled instance, meaning the one that owns the handle, releases Steam here.
        if (enabled)
            ReleaseSteam();
    }

    void OnApplicationQuit()
    {
        ReleaseSteam();
    }
	
    // release in editor, shut down otherwise
    void ReleaseSteam()
    {
        // Clearing the handle makes repeat calls harmless, for example OnApplicationQuit followed
        // by OnDestroy.
        if (steam != null)
        {

            if (Application.isEditor == true)
            {
                // Don't call Shutdown in the editor, use ReleaseManagedResources instead
                steam.ReleaseManagedResources();
            }
            else
            {
                steam.Shutdown();
            }

            steam = null;
        }
    }
}
