/*
 * Steps through playObjets as a ring and shows one entry at a time. The GalleryItemController
 * parent of the current entry moves to local x -3000, and the parent of the new entry moves to the
 * local origin. The index is static, so all instances share it. Touching the object assigned as
 * next steps forward, and any other object steps back. The chosen entry is then handed to
 * PlayPers.Instance. Start shows the entry at the shared index and hands it over the same way.
 */
using System;
using UnityEngine;

public class NextPrevPers : ButtonWidget
{
    [FullInspector.InspectorCategory("Action")]
    public GameObject[] playObjets;

    [FullInspector.InspectorCategory("Action")]
    public GameObject next;

    [FullInspector.InspectorCategory("Action")]
    public GameObject prev;

    private static int count = 0;

    protected override void DoTouch()
    {
        if (gameObject == next)
        {
            NextPers();
        }
        else
        {
            PrevPers();
        }
        PlayPers.Instance.playObjet = playObjets[count];
        base.DoTouch();
    }

    private void PrevPers()
    {
        // Stepping back from 0 wraps to the last index; with 4 entries, 0 goes to 3.
        if (count == 0)
        {
            playObjets[count].GetComponentInParent<GalleryItemController>().gameObject.transform.localPosition = new Vector3(-3000f, 0f, 0f);
            count = playObjets.Length - 1;
            playObjets[count].GetComponentInParent<GalleryItemController>().gameObject.transform.localPosition = Vector3.zero;
            return;
        }
        if (count >= 1 && count <= playObjets.Length - 1)
        {
            playObjets[count].GetComponentInParent<GalleryItemController>().gameObject.transform.localPosition = new Vector3(-3000f, 0f, 0f);
            count--;
            playObjets[count].GetComponentInParent<GalleryItemController>().gameObject.transform.localPosition = Vector3.zero;
        }
    }
    private void NextPers()
    {
        // Stepping forward from the last index wraps to 0; with 4 entries, 3 goes to 0.
        if (count == playObjets.Length - 1)
        {
            playObjets[count].GetComponentInParent<GalleryItemController>().gameObject.transform.localPosition = new Vector3(-3000f, 0f, 0f);
            count = 0;
            playObjets[count].GetComponentInParent<GalleryItemController>().gameObject.transform.localPosition = Vector3.zero;
            return;
        }
        if (count >= 0 && count <= playObjets.Length - 1)
        {
            playObjets[count].GetComponentInParent<GalleryItemController>().gameObject.transform.localPosition = new Vector3(-3000f, 0f, 0f);
            count++;
            playObjets[count].GetComponentInParent<GalleryItemController>().gameObject.transform.localPosition = Vector3.zero;
        }
    }

    private void Start()
    {
        playObjets[count].GetComponentInParent<GalleryItemController>().gameObject.transform.localPosition = Vector3.zero;
        PlayPers.Instance.playObjet = playObjets[count];
    }

    private void Update()
    {
    }
}
