/*
 * Loads scene levelToLoad through the scene's SceneFader, either on a tap or when the scenario's
 * end stage fires. Taps are ignored for the first second after Start. Only the first accepted tap
 * or end event starts a load. Start also caps the frame rate at 60.
 */
using UnityEngine;

public class LogoTap : MonoBehaviour {
    public int levelToLoad = 1;
	
        bool __lockProcess = false;
    	void DoTap() {
            if (__lockTap) {
                return;
            }

            if (__lockProcess) {
                return;
            }
            // This is set before loading, so a later tap or end event cannot start a second load.
            __lockProcess = true;

		    SceneFader Fader = Beldero.Utils.SceneObjects.FirstComponent<SceneFader>(true, true);
		    if (Fader != null) {
                Fader.LoadScene (levelToLoad);
            }
        }

		void OnEndScenario () {
			DoTap();
		}

    // Use this for initialization
    void Awake()
    {
        BoxCollider thisCollider = GetComponent<BoxCollider>();
        if (thisCollider)
        {
            thisCollider.enabled = true;
        }
    }

        /// <summary>
        /// This stays true until the one-second wait started in Start finishes. DoTap returns early
        /// while it is set.
        /// </summary>
        bool __lockTap = true;
	void Start () {
         Application.targetFrameRate = 60;

            AppState appState = AppState.instance;
            InputMT inputMT = Beldero.Utils.MonoBehaviourSingleton<InputMT>.Instance;

            Messenger.AddListener(ScenarioStages.Stage_End.EventName, OnEndScenario);

            StartCoroutine(MgCoroutineHelper.WaitThenCallback(1f, delegate()
                {
                    __lockTap = false;
                }));
	}

	void OnMouseDownMT () {
            DoTap();
        }

        void OnDestroy() {
            // The listener is removed only if the event is still in the table.
            if (Messenger.eventTable.ContainsKey(ScenarioStages.Stage_End.EventName))
			    Messenger.RemoveListener(ScenarioStages.Stage_End.EventName, OnEndScenario);
        }
}
