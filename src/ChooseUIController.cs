using UnityEngine;

// The choose screen (a child of its mode object): Back hides the mode and shows the gallery again.
public class ChooseUIController : MonoBehaviour
{
    public void BackToGallery()
    {
        transform.parent.gameObject.SetActive(false);
        var start = GameController.Instance.startScreen;
        if (start != null)
            start.SetActive(true);
    }
}
