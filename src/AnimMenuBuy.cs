/*
 * Starts the purchase menu's layered animations in Awake and registers its buttons with the start
 * screen while it exists. The plates play an intro and then loop a cycle clip. The in-app panel
 * plays once, and the bubbles loop and the clouds play their intro after a short wait. Five
 * seconds past the cloud intro's length, the clouds switch to a looping clip. Start hands the buy
 * and restore buttons' Animation components to Caltavel_StartScrn, and OnDestroy unregisters them.
 */
using UnityEngine;
using FullInspector;
using Beldero.Utils;

public class AnimMenuBuy : BaseBehavior
{
    [InspectorCategory("Animation")]
    public AnimationClip inAPPClip;
    [InspectorCategory("Animation")]
    public GameObject inAPPGameObject;
    [InspectorCategory("Animation")]
    public float inAPPAnimSpeed;
    [InspectorCategory("Animation")]
    public AnimationClip platesClip;
    [InspectorCategory("Animation")]
    public AnimationClip plates_cickleClip;
    [InspectorCategory("Animation")]
    public GameObject platesGameObject;
    [InspectorCategory("Animation")]
    public float plates_cickleAnimSpeed;
    [InspectorCategory("Animation")]
    public AnimationClip bubblesClip;
    [InspectorCategory("Animation")]
    public GameObject bublesGameObject;
    [InspectorCategory("Animation")]
    public float bubblesAnimSpeed;
    [InspectorCategory("Animation")]
    public AnimationClip cloudsClip;
    [InspectorCategory("Animation")]
    public AnimationClip clouds_cickleClip;
    [InspectorCategory("Animation")]
    public GameObject cloudsGameObject;
    [InspectorCategory("Animation")]
    public float cloudesAnimSpeed;
    [InspectorCategory("Animation")]
    public float cloudes_cickleAnimSpeed;
    [InspectorCategory("Action")]
    public GameObject charactersInAPPRootPath;
    [InspectorCategory("Animation")]
    public GameObject buyButton;
    [InspectorCategory("Animation")]
    public GameObject restoreButton;

    private AnimBasic _tmpBasic2;

    protected override void Awake ()
    {
        base.Awake();

        // This handle is read only for the cloud intro's length, which times the switch to the
        // cloud loop below.
        _tmpBasic2 = AnimBasic.Create(cloudsGameObject, cloudsClip.name);
        var inAPPBasic = AnimBasic.Create(inAPPGameObject, inAPPClip.name);

        var basic = Anim.PlayWithSound(platesGameObject, platesClip.name);
        // Waiting basic.length after the intro starts makes the looping plates clip begin as the
        // intro ends.
        StartCoroutine(MgCoroutineHelper.WaitThenCallback(basic.length, () =>
        {
            Anim.PlayWithSound(platesGameObject, plates_cickleClip.name, plates_cickleAnimSpeed, false, WrapMode.Loop);
        }));

        Anim.PlayWithSound(inAPPGameObject,inAPPClip.name,inAPPAnimSpeed);

        // Bubbles and clouds start from a coroutine at least 0.01 s later, not directly inside
        // Awake.
        StartCoroutine(MgCoroutineHelper.WaitThenCallback(0.01f,()=>{
            
            Anim.PlayWithSound(bublesGameObject, bubblesClip.name, bubblesAnimSpeed, false, WrapMode.Loop);
            Anim.PlayWithSound(cloudsGameObject, cloudsClip.name, cloudesAnimSpeed);
        }));

        // The wait counts from Awake, so a 3 s cloud intro gives the loop at 8 s, about 5 s after
        // that intro ends.
        StartCoroutine(MgCoroutineHelper.WaitThenCallback(_tmpBasic2.length + 5, () =>
        {
            Anim.PlayWithSound(cloudsGameObject, clouds_cickleClip.name, cloudes_cickleAnimSpeed, false, WrapMode.Loop);
        }));
    }

    // Use this for initialization
    void Start () 
	{
        // Needs Caltavel_StartScrn.Instance to exist before this Start runs, and both buttons must
        // carry an Animation component.
        Caltavel_StartScrn.Instance.OnPlayInAppButtons(buyButton.GetComponent<Animation>(), restoreButton.GetComponent<Animation>());
    }
	
	void OnDestroy()
	{	
        // Pairs with the registration in Start, so the start screen stops using these buttons once
        // the menu is gone.
        Caltavel_StartScrn.Instance.OffPlayInAppButtons();
	}
}
