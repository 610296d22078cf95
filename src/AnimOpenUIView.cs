/*
 * Runs a chain of animations when touched. It enables the cash wall and runs the base touch. It
 * then finds SettingsUIView(Clone) in UIContainer and plays an entry clip on it, plays animClip on
 * playGameObject, and plays an entry clip on the Bubbles child of settings_form. Bubbles switches
 * to a looping clip after a delay. The AnimBasic handle for animClip is kept in _basic so that
 * touches are ignored while it plays. The first instance to wake becomes the static Instance.
 */
using UnityEngine;
using Beldero.Utils;

public class AnimOpenUIView : OpenUIView
{
    [FullInspector.InspectorCategory("Animation")]
    public AnimationClip animClip;

    [FullInspector.InspectorCategory("Animation")]
    public GameObject playGameObject;

    [FullInspector.InspectorCategory("Animation")]
    public GameObject closeUIView;

    [FullInspector.InspectorCategory("Animation")]
    public float animSpeed;

    public static AnimOpenUIView Instance;

    private AnimBasic _basic;
    private GameObject _bubbles;
    private AnimBasic _tmp;

    private Vector3 _ancPos;
    private Vector3 _objPos;
    private Vector3 _startPos;
    internal GameObject _setForm;
    private float _zPos;

    internal bool _goMoveBack = false;
    internal bool _goMoveForward = true;

    protected override void Awake()
    {
        if (!Instance)
        {
            Instance = this;
        }
        base.Awake();

        if (animClip)
        {
            // Without animClip, _basic stays null; DoTouch returns before reading it in that case.
            _basic = AnimBasic.Create(playGameObject, animClip.name);
        }
        _ancPos = GameController.Instance._ancPos;
    }

    protected override void DoTouch()
    {
        GameController.Instance.cashWall.enabled = true;

        base.DoTouch();

        if (!animClip)
        {
            return;
        }

        // A touch during the clip is dropped only after the cash wall has been enabled and the
        // base touch has run.
        if (_basic.isPlaying)
        {
            return;
        }

        _setForm = UIContainer.FindChild("SettingsUIView(Clone)").FindChild("SettingsForm").FindChild("settings_form");
        // The form is moved back to world origin before its parent's entry clip plays.
        _setForm.transform.position = Vector3.zero;

        if (SetPosIphoneX.Instance) { Anim.PlayWithSound(UIContainer.FindChild("SettingsUIView(Clone)"), "InSettings_iphoneX", 0.8f, false); }
        else { Anim.PlayWithSound(UIContainer.FindChild("SettingsUIView(Clone)"), "InSettings_new", 0.8f, false); }
        _basic = Anim.PlayWithSound(playGameObject, animClip.name, animSpeed, false);

        _bubbles = GameObject.Find("settings_form").FindChild("Bubbles");
        _tmp = Anim.PlayWithSound(_bubbles, "InBubbles_new", 0.4f, false);
        // The looping Bubbles clip starts after twice _tmp.length, so an entry clip of 0.5 s gives
        // a 1 s wait.
        StartCoroutine(MgCoroutineHelper.WaitThenCallback(_tmp.length * 2f, () =>
        {
            Anim.PlayWithSound(_bubbles, "Bubbles", 0.5f, false, WrapMode.Loop);
        }));
    }

    private void WallOn()
    {
        if (InputMT.GetMouseButtonUp(0))
        {
            Transform touchedObj = CustomScreen.GetClickObj2D();
            if (!touchedObj)
            {
                return;
            }

            if (touchedObj.gameObject != gameObject)
            {
                return;
            }

            GameController.Instance.cashWall.enabled = true;
        }
    }

    private void Update()
    {
    }
}
