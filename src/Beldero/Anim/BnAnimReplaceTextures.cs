/*
 * Swaps the main texture of this object's renderer material for the entry of textures chosen by
 * activeTextureIndex, and restores the texture captured in Awake when the index falls outside the
 * array. Update polls the float index, truncated to int, and _cached_activeIndex stops the same
 * index from being applied twice in a row. Index changes also arrive through the
 * "AE_ReplaceTexture" Messenger event, filtered to this GameObject. OnDisable puts the original
 * texture back and remembers the index so OnEnable can reapply it.
 */
using System;


using UnityEngine;

namespace Beldero.Anim
{
    [AddComponentMenu ("Beldero/AnimReplaceTextures")]
    [ExecuteInEditMode]
    [RequireComponent (typeof (MeshFilter))]
    [RequireComponent (typeof (MeshRenderer))]

    public class BnAnimReplaceTextures : MonoBehaviour
    {
        [NonSerialized ]
        Texture _origTexture;
        
        /// <summary>
        /// The index is read as an int by truncation toward zero, so 2.9 selects textures[2] and
        /// -0.5 selects textures[0]; only values of -1 or below, or of at least textures.Length,
        /// reset the texture.
        /// </summary>
        public float activeTextureIndex = -1;

        [SerializeField]
        public Texture[] textures = new Texture[0];

        /// <summary>
        /// _firstReplace and _rendererEnabled keep the renderer's enabled state from before the
        /// first in-range swap, so a later reset can restore it after swaps forced the renderer on.
        /// </summary>
        bool _firstReplace = true;
        bool _rendererEnabled = true;

        int _cached_activeIndex = -1;
        /// <summary>
        /// Set only in OnDisable when an original texture exists; -1 means there is nothing to
        /// reapply on enable.
        /// </summary>
        int _restore_activeIndex = -1;

        // Use this for initialization
        void Awake ()
        {
            _origTexture = null;
            Renderer rend = GetComponent<Renderer> ();
            // Renderer.material gives this renderer its own material instance, so the captured
            // texture and later swaps leave the shared material asset unchanged.
            if (rend != null && rend.material != null)
            {
                _origTexture = rend.material.mainTexture;
            }
        }

        void OnEnable()
        {
            if ((_origTexture != null) &&
                (_restore_activeIndex != -1))
            {
                _ReplaceTexture(_restore_activeIndex);
            }

            Messenger.AddListener<int, GameObject>("AE_ReplaceTexture", AE_ReplaceTexture);
        }

        // Use this for initialization
        void Start ()
        {
            if (_cached_activeIndex != (int)activeTextureIndex)
            {
                ReplaceTexture((int)activeTextureIndex);
            }
        }
        
        // Update is called once per frame
        void Update ()
        {
            if (_cached_activeIndex != (int)activeTextureIndex)
            {
                _ReplaceTexture((int)activeTextureIndex);
            }
        }

        void OnDisable()
        {

            if (_origTexture != null)
            {
                // The index is saved before _ReplaceTexture(-1) overwrites _cached_activeIndex.
                _restore_activeIndex = _cached_activeIndex;
                _ReplaceTexture(-1);
            }

            if (Messenger.eventTable.ContainsKey("AE_ReplaceTexture"))
            {
                Messenger.RemoveListener<int, GameObject>("AE_ReplaceTexture", AE_ReplaceTexture);
            }
        }

        void _ResetTexture()
        {
            if (_origTexture == null)
            {
                return;
            }

            Material mat = null;

            Renderer rend = GetComponent<Renderer>();
            if (rend == null)
            {
                return;
            }

            mat = rend.material;
            if (mat != null)
            {
                mat.mainTexture = _origTexture;
            }
        }

        bool _ReplaceTexture(int index)
        {

            if (!enabled)
            {
                return false;
            }

            if (_cached_activeIndex == index)
            {
                return false;
            }

            // The index is cached before the renderer and material checks, so Update does not
            // retry an index that failed there until the index changes.
            _cached_activeIndex = index;
            
            Material mat = null;

            Renderer rend = GetComponent<Renderer>();
            if (rend == null)
            {
                return false;
            }

            mat = rend.material;
            if (mat == null)
            {
                Debug.LogError((name + " ReplaceTexture say: internal error: not access to material!").AddTime()); // this is for alpha test
                return false;
            }



            // With textures of length 3, indices -1 and 3 both take this reset branch, while 0 to
            // 2 swap.
            if (textures != null && (index <= -1 || index >= textures.Length))
            {
                // reset to original texture:
                if (_origTexture != null)
                {
                    mat.mainTexture = _origTexture;
                }
                _firstReplace = true;
                rend.enabled = _rendererEnabled;

            }
            else
            {
                
                if (_firstReplace)
                {
                    _firstReplace = false;
                    _rendererEnabled = rend.enabled;
                }

                rend.enabled = true;

                if (textures[index] != null)
                {
                    mat.mainTexture = textures[index];
                }
                else
                {
                    // Note: this is intentional to support textures with null-area or color => disabled AR-recognition
                }
            }
            
            return true;

        }

        void AE_ReplaceTexture(int index, GameObject obj)
        {
            if (obj != this.gameObject)
            {
                return;
            }

            // Goes through the public method so activeTextureIndex follows the event and Update
            // does not switch back.
            ReplaceTexture(index);
        }

        public bool ReplaceTexture(int index)
        {
            if (!enabled)
            {
                return false;
            }

            this.activeTextureIndex = index;
            return _ReplaceTexture(index);
        }

    } // BnAnimReplaceTextures

}
