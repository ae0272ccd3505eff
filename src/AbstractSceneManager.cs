/*
 * Runs a per-frame scene-switching state machine on a persistent object: Awake fills a delegate
 * table indexed by SceneStateEnum, and Update calls the entry for the current state. SwitchScene
 * only records a pending name and parameters. Run notices the mismatch with the current name and
 * walks Reset, Preload, Load, Unload (skipped when no current name is recorded) and Postload, then
 * Ready returns to Run. Subclasses hook in through the protected virtual callbacks, which fire in
 * that order, and can opt into GC.Collect at close or ready.
 */
using System;
using UnityEngine;

public abstract class AbstractSceneManager : MonoBehaviour
{
    // --------------------------------------------------------------------------
	// Common Objects.

	private UnityEngine.AsyncOperation _ResourceUnloadTask;
    /// <summary>
    /// Pending LoadSceneAsync handle; set in Preload, polled and cleared in Load.
    /// </summary>
    private UnityEngine.AsyncOperation _SceneLoadTask;

	// --------------------------------------------------------------------------
	// Scene Data.

	private string _PreviousSceneName = string.Empty;
	/// <summary>
	/// Empty until Awake reads the active scene; an empty value makes Reset skip the close
	/// callbacks and Load skip the Unload state.
	/// </summary>
	private string _CurrentSceneName  = string.Empty;
    /// <summary>
    /// Target scene; Run starts a switch whenever this differs from the current name.
    /// </summary>
    private string _NextSceneName     = string.Empty;

	// --------------------------------------------------------------------------
	// Scene State Machine.

	private delegate void UpdateDelegate();
	/// <summary>
	/// Values are used as array indexes, so they must stay contiguous from zero and below Count_.
	/// </summary>
	protected enum SceneStateEnum
	{
		None,
		Reset,
		Preload,
		Load,
		Unload,
		Postload,
		Ready,
		Run,

		/// <summary>
		/// Not a state: its value sizes the delegate table, so it must remain last.
		/// </summary>
		Count_
	}

	/// <summary>
	/// Starts at the default value None, which Awake maps to UpdateSceneReady, so the first frame
	/// fires the ready callbacks for the scene already open.
	/// </summary>
	private SceneStateEnum _SceneState;
	private UpdateDelegate[] _UpdateDelegates;

	// --------------------------------------------------------------------------
	// Constructor.

	// Protects constructor so that our children can call the constructor.
	protected AbstractSceneManager()
	{
	}

	// --------------------------------------------------------------------------
	// Properties.

	public object[] CurrentSceneParams { get; protected set; }

	public string CurrentSceneName { get { return _CurrentSceneName; } }

	protected    string PreviousSceneName { get { return _PreviousSceneName; } }
    protected    string NextSceneName     { get { return _NextSceneName;     } }
    
	protected SceneStateEnum SceneState { get { return _SceneState; } }

	// --------------------------------------------------------------------------
	// MonoBehaviour Methods.

	protected virtual void Awake()
	{
		// Keeps this instance alive even on scene loads.
		DontDestroyOnLoad(gameObject);

		// Initializes.
		_UpdateDelegates = new UpdateDelegate[(int)SceneStateEnum.Count_];
		_UpdateDelegates[(int)SceneStateEnum.None]      = UpdateSceneReady;
		_UpdateDelegates[(int)SceneStateEnum.Reset   ]  = UpdateSceneReset;
		_UpdateDelegates[(int)SceneStateEnum.Preload]   = UpdateScenePreload;
		_UpdateDelegates[(int)SceneStateEnum.Load]      = UpdateSceneLoad;
		_UpdateDelegates[(int)SceneStateEnum.Unload]    = UpdateSceneUnload;
        _UpdateDelegates[(int)SceneStateEnum.Postload]  = UpdateScenePostload;
		_UpdateDelegates[(int)SceneStateEnum.Ready]     = UpdateSceneReady;
		_UpdateDelegates[(int)SceneStateEnum.Run]       = UpdateSceneRun;
		
		CurrentSceneParams = new object[]{};
		// Current and next start equal, so Run stays idle until SwitchScene asks for a different
		// name.
		_CurrentSceneName = _NextSceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
	}

	protected virtual void Start()
	{
	}

    protected void Update()
	{
		if (_UpdateDelegates[(int)_SceneState] != null)
		{
			_UpdateDelegates[(int)_SceneState]();
		}
	}
	
	protected virtual void OnDestroy()
	{
		if (_UpdateDelegates != null)
		{
			for (int i = 0; i < _UpdateDelegates.Length; ++i)
			{
				_UpdateDelegates[i] = null;
			}

			_UpdateDelegates = null;
		}
	}

	// --------------------------------------------------------------------------
	// Public Methods.

	public virtual void SwitchScene(string nextSceneName, params object[] parameters)
	{
		// Compares against the pending name, not the current one: repeating a request for the
		// scene already queued is ignored and keeps the earlier parameters.
		if(nextSceneName != _NextSceneName)
		{
			CurrentSceneParams = parameters;
			_NextSceneName = nextSceneName;
		}
	}

	// --------------------------------------------------------------------------
	// Protected Virtual Methods.

	// Current Scene.

	protected virtual void OnCurrentSceneClose()
	{
	}

	// GC Collect.

	protected virtual bool ShallCallGCCollectOnCurrentSceneClose()
	{
		return true;
	}

	// Next Scene.

	protected virtual void OnNextScenePreload()
	{
	}

	protected virtual void OnNextSceneLoadProgressUpdate(float progress)
	{
	}

	protected virtual void OnCurrentScenePreUnLoad()
	{
	}

	protected virtual void OnCurrentSceneUnLoadProgressUpdate(float progress)
	{
	}

	protected virtual void OnNextScenePostLoad()
	{
	}

	// GC Collect.

	protected virtual bool ShallCallGCCollectOnCurrentSceneReady()
	{
		return false;
	}

	// Current Scene.

	protected virtual void OnCurrentSceneReadyAndRunning()
	{
	}

	// --------------------------------------------------------------------------
	// Private Methods.

	// State Machine.

	private void UpdateSceneReset()
	{
		if (_CurrentSceneName != string.Empty)
		{
			OnCurrentSceneClose();
            
			if (this.ShallCallGCCollectOnCurrentSceneClose())
			{
				System.GC.Collect();
			}
		}

        _SceneState = SceneStateEnum.Preload;
	}

	private void UpdateScenePreload()
	{
		OnNextScenePreload();
        // The single-argument LoadSceneAsync uses single mode, replacing the open scenes once it
        // completes.
        _SceneLoadTask = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(_NextSceneName);
        _SceneState = SceneStateEnum.Load;
	}
	
	private void UpdateSceneLoad()
	{
        if (_SceneLoadTask.isDone)
        {
            _SceneLoadTask = null;
            
            // With no previous scene name there is nothing to release, so the resource unload step
            // is skipped.
            if (_CurrentSceneName == string.Empty)
            {
                _SceneState = SceneStateEnum.Postload;
            }
            else
            {
                _SceneState = SceneStateEnum.Unload;
            }
        }
        else
        {
            OnNextSceneLoadProgressUpdate(_SceneLoadTask.progress);
        }
	}
	
	private void UpdateSceneUnload()
	{
		// Spread over several frames: the first call fires the pre-unload hook and starts
		// UnloadUnusedAssets, later calls report progress until the task finishes.
		if (_ResourceUnloadTask == null)
		{
			OnCurrentScenePreUnLoad();
			_ResourceUnloadTask = Resources.UnloadUnusedAssets();
		}
		else if (_ResourceUnloadTask.isDone)
		{
			_ResourceUnloadTask = null;
            _SceneState = SceneStateEnum.Postload;
		}
		else
		{
			OnCurrentSceneUnLoadProgressUpdate(_ResourceUnloadTask.progress);
		}
	}
	
	private void UpdateScenePostload()
	{
		OnNextScenePostLoad();

		// Names change only after load and unload finish. The current name is the scene that was
		// loaded, so a switch requested while it loaded stays pending for Run.
		_PreviousSceneName = _CurrentSceneName;
		_CurrentSceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

        _SceneState = SceneStateEnum.Ready;
	}

	private void UpdateSceneReady()
	{
		if (this.ShallCallGCCollectOnCurrentSceneReady())
		{
			System.GC.Collect();
		}

        // State is set to Run before the callback, so a SwitchScene made inside it is picked up by
        // the next frame's Run check.
        _SceneState = SceneStateEnum.Run;
		OnCurrentSceneReadyAndRunning();
	}

	private void UpdateSceneRun()
	{
		// Example: current is Menu and SwitchScene("Game") sets next to Game, so this frame moves
		// to Reset and the load begins over the following frames.
		if (_CurrentSceneName != _NextSceneName)
		{
            _SceneState = SceneStateEnum.Reset;
		}
	}
}
