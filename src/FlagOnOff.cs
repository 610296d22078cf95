/*
 * On Start, shows or hides the flags in both language lists according to the FlagShow preference.
 * Any value above zero means show, and a missing key counts as 0, which means hide. When hiding,
 * every langSelection entry that has children is first moved to local x 90.
 */
using UnityEngine;

public class FlagOnOff : MonoBehaviour
{
    public GameObject langActive;

    public GameObject langSelection;

    private void FlagShowHide()
    {
        bool _flagShow = PlayerPrefs.GetInt("FlagShow", 0) > 0 ? true : false;
        if (!_flagShow)
        {
            SetPosLangSelection();
        }
        for (int i = 0; i < langActive.transform.childCount; i++)
        {
            // Toggles the second child of each langActive entry. langSelection entries toggle
            // their third child, and entries with no children are skipped.
            langActive.transform.GetChild(i).GetChild(1).gameObject.SetActive(_flagShow);
        }
        for (int i = 0; i < langSelection.transform.childCount; i++)
        {
            if (langSelection.transform.GetChild(i).childCount > 0)
            {
                langSelection.transform.GetChild(i).GetChild(2).gameObject.SetActive(_flagShow);            
            }
        }
    }

    void SetPosLangSelection()
    {
        for (int i = 0; i < langSelection.transform.childCount; i++)
        {
            if (langSelection.transform.GetChild(i).childCount > 0)
            {
                langSelection.transform.GetChild(i).localPosition = new Vector3(90f, langSelection.transform.GetChild(i).localPosition.y, langSelection.transform.GetChild(i).localPosition.z);
            }
        }   
    }

    void Start()
    {
        FlagShowHide();
    }

    void Update()
    {
    }
}
