using System;
using UnityEngine;

// One animation clip (with its object, speed and sound) that a pipe progress listener plays.
[Serializable]
public class AnimClipItemData
{
    public GameObject animSource;
    public AnimationClip animClip;
    public float speed = 1f;
    public AudioClip audioClip;
    public float volume = 1f;
}
