using System.Collections.Generic;
using Beldero.Utils;
using UnityEngine;

// The start-screen gallery: collects the plates under scrollView, gives Caltavel_StartScrn the dancing
// characters and their frames (index-aligned) with a shuffle bag over them, starts the plates' bubbles
// and turns a tap (press and release at the same place) on a plate into GameController.OpenPlate.
public partial class GalleryController : MonoBehaviourSingleton<GalleryController>
{
    public GameObject scrollView;
    public float tapDistance = 20f;

    internal RandomNotRepeat rndm;
    internal Vector3 _saveMousePos; // world point of the press (MenuBuyOpenUIView compares it with CustomScreen.GetMousePos)
    Vector3 pressPos;
    bool pressOnView;
    internal readonly List<GalleryPlateController> plates = new List<GalleryPlateController>();
    int dancers;

    // Gives the plate's character and frame to the start screen (GalleryController.StartScreen.cs).
    partial void AddDancer(GalleryPlateController plate, GameObject character, Animation frame);

    void Start()
    {
        var root = scrollView != null ? scrollView : gameObject;
        plates.AddRange(root.GetComponentsInChildren<GalleryPlateController>(true));
        foreach (var plate in plates)
        {
            var item = plate.GetComponentInChildren<GalleryItemController>(true);
            var frame = plate.transform.Find("Unit").GetChild(0).GetComponent<Animation>();
            var character = item != null && item.objectForPlay != null ? item.objectForPlay : null;
            if (character != null && frame != null && character.GetComponent<Animation>() != null)
            {
                AddDancer(plate, character, frame);
            }
            plate.PlayBubbles();
        }
        rndm = new RandomNotRepeat(0, dancers - 1);
    }

    void Update()
    {
        if (InputMT.GetMouseButtonDown(0))
        {
            pressPos = InputMT.mousePosition;
            _saveMousePos = CustomScreen.GetMousePos();
            pressOnView = AppState.instance.isShowUIView; // a press on an open view (dialog, gate) is no plate tap
        }
        else if (InputMT.GetMouseButtonUp(0) && !pressOnView && Vector2.Distance(pressPos, InputMT.mousePosition) <= tapDistance)
        {
            var plate = PlateAt(InputMT.mousePosition);
            if (plate != null)
            {
                MonoBehaviourSingleton<GameController>.Instance.OpenPlate(plate);
            }
        }
    }

    GalleryPlateController PlateAt(Vector3 screenPos)
    {
        var cam = Camera.main;
        if (cam == null)
        {
            return null;
        }
        var hit = Physics2D.Raycast(cam.ScreenToWorldPoint(screenPos), Vector2.zero);
        return hit.collider != null ? hit.collider.GetComponentInParent<GalleryPlateController>() : null;
    }
}
