/*
 * Builds and drives the scene objects for one parsed sprite. It creates a container scaled by the
 * sprite's scale, then a child for each layer, and under it a child with a SpriteRenderer for each
 * sub-layer. Every sub-layer has its own SpriteSubLayerAnimator, and Update ticks each animator
 * once per frame. Play, stop and alpha calls are passed on to every animator. Only the animator
 * for a layer's first sub-layer raises completion and trigger events, which are passed on to the
 * callbacks. Children are indexed by lowercased material name and by tag for lookup. Setup must
 * run before IsFlipped is used, because that reads the container it creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;

namespace ModManagement.Sprite
{
    public class SpriteBehavior : MonoBehaviour, ISpriteBehavior, IDisposable
    {
        /// <summary>
        /// Keys are the lowercased sub-layer material names alone, not the "material.texture" names
        /// used to load materials.
        /// </summary>
        private Dictionary<string, List<GameObject>> _gameObjectsWithMaterial = new Dictionary<string, List<GameObject>>();
        private Dictionary<string, List<GameObject>> _taggedGameObjects = new Dictionary<string, List<GameObject>>();
        private List<SpriteSubLayerAnimator> _animators = new List<SpriteSubLayerAnimator>();
        private float _alpha = 1f;
        /// <summary>
        /// Sub-layer n sits at local z = -0.0001 × n under its layer, so sub-layer 2 is at -0.0002.
        /// </summary>
        private const float subLayerSpacing = 0.0001f;

        private Transform _container;
        private Action<string> _onAnimationComplete;
        private string _currentClip;

        public void Setup(IMod mod, Sprite sprite)
        {
            _gameObjectsWithMaterial.Clear();
            _taggedGameObjects.Clear();
            _animators.Clear();

            name = sprite.name;
            // The sprite's scale is set on all three axes of the container; IsFlipped later
            // changes only the sign of its x.
            _container = CreateChild("Container", transform, Vector3.zero, sprite.scale).transform;

            foreach (var layer in sprite.layers)
            {
                CreateLayer(mod, sprite.name, layer, _container);
            }
        }

        private void CreateLayer(IMod mod, string modelName, SpriteLayer layer, Transform parent)
        {
            var go = CreateChild(layer.name, parent, Vector3.zero);

            // Layer tags point at the layer object and sub-layer tags at the sub-layer object;
            // both go into the same tag index.
            foreach (var tag in layer.tags)
            {
                AddTaggedGameObject(go, tag);
            }

            //for each sub-layer; either a shadow or some coloured layer
            for (var subLayerIndex = 0; subLayerIndex < layer.subLayers.Length; subLayerIndex++)
            {
                var spriteRenderer = CreateSubLayer(mod, subLayerIndex, layer.subLayers[subLayerIndex], go.transform);

                // get a pre-loaded sprite and hand it to the animator
                var animations = layer.animations.Select(anim => new Animation
                {
                    name = anim.name,
                    playMode = anim.playMode,
                    rate = anim.rate,
                    frames = anim.frames.Select((frame, j) =>
                        new AnimationFrame
                        {
                            sprite = mod.LoadSprite(SpriteLayerGenerator.GenerateMeshName(layer, modelName, anim.name,
                                subLayerIndex, j)),
                            rate = frame.rate,
                            trigger = frame.trigger
                        }).ToArray()
                });
                // Only sub-layer 0 may signal, so completion and trigger events fire once per
                // layer rather than once per sub-layer. A sprite with several layers still raises
                // them once for each layer.
                var animator = new SpriteSubLayerAnimator(spriteRenderer, animations, subLayerIndex == 0);
                animator.OnAnimationComplete += HandleAnimationComplete;
                animator.OnTrigger += HandleTrigger;
                _animators.Add(animator);
            }
        }

        private SpriteRenderer CreateSubLayer(IMod mod, int index, SpriteSubLayer subLayer, Transform parent)
        {
            // Matches the name that GenerateMaterials gives its instantiated material, for example
            // "default.knight_body".
            var materialName = subLayer.material + "." + subLayer.texture;

            var go = CreateChild(materialName, parent, Vector3.back * subLayerSpacing * index);
            var spriteRenderer = go.AddComponent<SpriteRenderer>();

            spriteRenderer.sharedMaterial = mod.LoadMaterial(materialName);
            // Indexed under the plain material name, so GetGameObjectsWithMaterial("default")
            // finds every sub-layer using it, whatever its texture.
            AddGameObjectWithMaterial(go, subLayer.material);
            foreach (var tag in subLayer.tags)
            {
                AddTaggedGameObject(go, tag);
            }

            return spriteRenderer;
        }

        /// <summary>
        /// Completion reaches callers through the parameterless OnAnimationComplete and through the
        /// string callback of the explicit interface member, which is given the current clip's name.
        /// </summary>
        private void HandleAnimationComplete()
        {
            OnAnimationComplete?.Invoke();
            // Current is the last name passed to PlayAnimation(string). It stays null until that
            // is called, even though each animator starts its first clip on its own.
            _onAnimationComplete?.Invoke(Current);
        }

        private void HandleTrigger(string trigger)
        {
            OnAnimationTrigger?.Invoke(trigger);
        }

        private static GameObject CreateChild(string name, Transform parent, Vector3 localOffset,
            float localScale = 1f)
        {
            var go = new GameObject(name);
            // Parent is set first, so the position, rotation and scale that follow are relative to
            // the parent.
            go.transform.SetParent(parent);
            go.transform.localPosition = localOffset;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one * localScale;
            return go;
        }

        public string Name => gameObject.name;
        public GameObject ParentGameObject => gameObject;
        public Action<string> OnAnimationTrigger { get; set; }

        /// <summary>
        /// Stores a callback separate from the public OnAnimationComplete. Assigning through the
        /// interface leaves the public property unchanged; both are called on completion.
        /// </summary>
        Action<string> ISpriteBehavior.OnAnimationComplete
        {
            get => _onAnimationComplete;
            set => _onAnimationComplete = value;
        }

        public Action OnAnimationComplete { get; set; }

        public bool HasAnimation(string name)
        {
            // True if any sub-layer animator in any layer has the clip.
            return _animators.Any(x => x.Has(name));
        }

        /// <summary>
        /// Animators without the named clip keep their current clip, and one already on it does not
        /// restart. _currentClip records the name even if no animator has it.
        /// </summary>
        public void PlayAnimation(string name)
        {
            foreach (var animator in _animators)
            {
                animator.Play(name);
            }

            _currentClip = name;
        }

        /// <summary>
        /// Resumes every animator on its current clip and frame without resetting either.
        /// </summary>
        public void PlayAnimation()
        {
            foreach (var animator in _animators)
            {
                animator.Play();
            }
        }

        public void StopAnimation()
        {
            foreach (var animator in _animators)
            {
                animator.Stop();
            }
        }

        private void AddGameObjectWithMaterial(GameObject obj, string materialName)
        {
            // Lowercasing on both add and lookup makes material lookups case-insensitive.
            materialName = materialName.ToLower();
            if (!_gameObjectsWithMaterial.ContainsKey(materialName))
            {
                _gameObjectsWithMaterial.Add(materialName, new List<GameObject>());
            }

            _gameObjectsWithMaterial[materialName].Add(obj);
        }

        public GameObject[] GetGameObjectsWithMaterial(string materialName)
        {
            materialName = materialName.ToLower();
            if (!_gameObjectsWithMaterial.ContainsKey(materialName))
            {
                // Misses return the shared empty array, and hits return a fresh copy, so callers
                // cannot change the index.
                return _noGameObjects;
            }

            return _gameObjectsWithMaterial[materialName].ToArray();
        }

        private void AddTaggedGameObject(GameObject obj, string tag)
        {
            // Tags are lowercased for the same case-insensitive lookup as materials.
            tag = tag.ToLower();
            if (!_taggedGameObjects.ContainsKey(tag))
            {
                _taggedGameObjects.Add(tag, new List<GameObject>());
            }

            _taggedGameObjects[tag].Add(obj);
        }

        public GameObject[] GetTaggedGameObjects(string tag)
        {
            tag = tag.ToLower();
            if (!_taggedGameObjects.ContainsKey(tag))
            {
                return _noGameObjects;
            }

            return _taggedGameObjects[tag].ToArray();
        }

        static GameObject[] _noGameObjects = new GameObject[0];
        /// <summary>
        /// True while any single animator is still playing.
        /// </summary>
        public bool IsPlaying => _animators.Any(x => x.IsPlaying);

        public bool IsFlipped
        {
            get => _container.localScale.x < 0;
            // Keeps the size of x and sets only its sign: a scale of 2 becomes -2 when flipped and
            // 2 again when unflipped.
            set => _container.localScale = new Vector3(math.abs(_container.localScale.x) * (value ? -1 : 1), _container.localScale.y, _container.localScale.z);
        }

        public float Alpha
        {
            get => _alpha;
            set
            {
                // The stored value is what the getter returns; each animator writes it into its
                // renderer's colour alpha.
                _alpha = value;
                for (var i = 0; i < _animators.Count; i++)
                {
                    _animators[i].Alpha = value;
                }
            }
        }
        
        public string Current => _currentClip;

        private void Update()
        {
            // Each tick advances by Unity's Time.deltaTime for this frame.
            for (var i = 0; i < _animators.Count; i++)
            {
                _animators[i].Tick();
            }
        }

        public void Dispose()
        {
            foreach (var animator in _animators)
            {
                animator.Dispose();
            }

            _animators.Clear();
            // Unity's Destroy takes effect at the end of the current frame and also removes the
            // layer and sub-layer children.
            Destroy(gameObject);
        }
    }
}
