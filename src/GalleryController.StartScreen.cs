using UnityEngine;

// The start screen's part of the gallery: index-aligned character and frame animations for
// Caltavel_StartScrn (characters with the beat data of their 7th dance only).
public partial class GalleryController
{
    partial void AddDancer(GalleryPlateController plate, GameObject character, Animation frame)
    {
        var start = Caltavel_StartScrn.Instance;
        var info = character.GetComponent<Caltavel_Info>();
        if (start != null && info != null && info._animInfo != null && info._animInfo.Length > 6)
        {
            start.randPersesAnim.Add(character.GetComponent<Animation>());
            start.randFramesAnim.Add(frame);
            start.countPerses = ++dancers;
        }
    }
}
