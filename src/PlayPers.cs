/*
 * Plays the animation of the object chosen by NextPrevPers. Update checks every frame and shows
 * animIsPlay while that animation runs. The clip name comes from the default clip of the object's
 * Animation component and stays empty when there is no such component. KostulPlayPers can then
 * replace both the name and the target object. The first instance to wake becomes Instance, and
 * NextPrevPers writes playObjet through it.
 */
using UnityEngine;
using Beldero.Utils;

public class PlayPers : ButtonWidget
{
    public static PlayPers Instance;

    [FullInspector.InspectorCategory("Action")]
    public GameObject animIsPlay;

    internal GameObject playObjet;
    private AnimBasic currAnim;

    protected override void DoTouch()
    {
        PlayCurrPers();
        base.DoTouch();
    }

    private void PlayCurrPers()
    {
        if (playObjet != null)
        {
            var animName = string.Empty;
            if (playObjet.GetComponent<Animation>())
            {
                animName = playObjet.GetComponent<Animation>().clip.name;
            }
            animName = KostulPlayPers(animName);
            currAnim = Anim.PlayWithSound(playObjet, animName, 1f, false);
        }
    }

    private string KostulPlayPers(string animName)
    {
        // For the four gallery items matched by name, a fixed clip name is used. It plays on the
        // nearest object at or above playObjet that carries Anim_Time_Debugger. playObjet keeps
        // that object until NextPrevPers assigns a new one.
        if (playObjet.GetComponentInParent<GalleryItemController>().gameObject.name == "LISA")
        {
            animName = "FOXC_HEAD";
            playObjet = playObjet.GetComponentInParent<Anim_Time_Debugger>().gameObject;
        }

        else if (playObjet.GetComponentInParent<GalleryItemController>().gameObject.name == "LOSHADKA")
        {
            animName = "HORS_HEAD";
            playObjet = playObjet.GetComponentInParent<Anim_Time_Debugger>().gameObject;
        }

        else if (playObjet.GetComponentInParent<GalleryItemController>().gameObject.name == "OBEZJAN")
        {
            animName = "MONKEY_LOOP";
            playObjet = playObjet.GetComponentInParent<Anim_Time_Debugger>().gameObject;
        }
        else if (playObjet.GetComponentInParent<GalleryItemController>().gameObject.name == "SLON")
        {
            animName = "Slon_3";
            playObjet = playObjet.GetComponentInParent<Anim_Time_Debugger>().gameObject;
        }
        return animName;
    }

    private void ShowRed()
    {
        if (currAnim != null && currAnim.isPlaying)
        {
            animIsPlay.SetActive(true);
        }
        else
        {
            animIsPlay.SetActive(false);
        }
    }

    private void Awake()
    {
        base.Awake();
        if (!Instance)
        {
            Instance = this;
        }
        animIsPlay.SetActive(false);
    }

    private void Start()
    { }

    private void Update()
    {
        ShowRed();
    }
}
