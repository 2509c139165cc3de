/*
 * Plays named frame animations on a single SpriteRenderer, advanced by the owner calling Tick each
 * frame. A timer accumulates the frame time scaled by the clip's rate and the current frame's
 * rate, and shows the next frame once it reaches 1. At the end of a clip, playMode decides whether
 * it loops, stops or passes to another clip. Completion and trigger events fire only when the
 * animator was built with allowSignals set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ModManagement.Sprite
{
    public struct Animation
    {
        public string name;
        public float rate;
        public AnimationFrame[] frames;
        public string playMode;
    }

    public struct AnimationFrame
    {
        public UnityEngine.Sprite sprite;
        public float rate;
        public string trigger;
    }


    public class SpriteSubLayerAnimator : IDisposable
    {
        public Action OnAnimationComplete;

        private readonly SpriteRenderer _spriteRenderer;
        private readonly bool _allowSignals;
        private readonly Dictionary<string, Animation> _animations;

        private Animation _currentAnimation;
        private bool _isPlaying;
        private int _currentFrame;
        private float _timer;
        /// <summary>
        /// Holds the rate of the frame now shown, which scales how fast the timer fills.
        /// </summary>
        private float _currentFrameRate = 1f;

        public Action<string> OnTrigger;

        public SpriteSubLayerAnimator(SpriteRenderer spriteRenderer, IEnumerable<Animation> animations, bool allowSignals)
        {
            _spriteRenderer = spriteRenderer;
            _allowSignals = allowSignals;
            // Duplicate clip names make ToDictionary throw, and an empty set makes First below
            // throw.
            _animations = animations.ToDictionary(key => key.name, value => value);
            // _currentAnimation starts as a default struct with a null name, so this first Play
            // always passes the same-name check and starts the first clip.
            Play(_animations.First().Value.name);
        }

        public bool IsPlaying => _isPlaying;

        public float Alpha
        {
            get => _spriteRenderer.color.a;
            set => _spriteRenderer.color = new Color(_spriteRenderer.color.r, _spriteRenderer.color.g, _spriteRenderer.color.b, value);
        }

        public bool Has(string name)
        {
            return _animations.ContainsKey(name);
        }

        public void Play(string name)
        {
            // Unknown names are ignored without changing state.
            if (!Has(name) || _currentAnimation.name == name) return;

            _currentAnimation = _animations[name];
            // Showing frame 0 may fire that frame's trigger at once, and a clip with no frames
            // goes straight to the end-of-clip handling.
            ShowFrame(0);
            _isPlaying = true;
        }

        public void Play()
        {
            _isPlaying = true;
        }

        public void Stop()
        {
            _isPlaying = false;
        }

        public void Tick()
        {
            if (!_isPlaying) return;

            // With clip rate 10 and frame rate 1, the timer reaches 1 after 0.1 s. At most one
            // frame advances per Tick, because ShowFrame resets the timer and any overshoot is
            // lost.
            _timer += Time.deltaTime * _currentAnimation.rate * _currentFrameRate;
            if (_timer >= 1f)
            {
                ShowFrame(_currentFrame + 1);
            }
        }

        private void ShowFrame(int index)
        {
            _currentFrame = index;
            if (_currentFrame >= _currentAnimation.frames.Length)
            {
                // LOOP wraps to frame 0. STOP signals and halts on the last frame shown. Any other
                // value, case-sensitive, signals and is played as the name of the next clip: the
                // clip's own name starts it over, and a name no clip has halts like STOP.
                switch (_currentAnimation.playMode)
                {
                    default:
                        SignalComplete();
                        if (_currentAnimation.playMode == _currentAnimation.name)
                        {
                            _currentFrame = 0;
                            break;
                        }
                        Stop();
                        // Stop comes first, so if the named clip is missing, or Play otherwise
                        // returns early, the animator stays halted; a clip that does start sets
                        // playing again.
                        Play(_currentAnimation.playMode);
                        return;

                    case "LOOP":
                        _currentFrame = 0;
                        break;

                    case "STOP":
                        SignalComplete();
                        Stop();
                        return;
                }
            }

            var animationFrame = _currentAnimation.frames[_currentFrame];
            // The new frame's rate sets how long it stays up: rate 2 halves its time and 0.5
            // doubles it.
            _currentFrameRate = animationFrame.rate;
            _spriteRenderer.sprite = animationFrame.sprite;
            if (_allowSignals && !string.IsNullOrEmpty(animationFrame.trigger))
            {
                OnTrigger?.Invoke(animationFrame.trigger);
            }
            // The timer resets on every frame shown, including loops and clip changes.
            _timer = 0f;
        }

        private void SignalComplete()
        {
            if (!_allowSignals) return;

            OnAnimationComplete?.Invoke();
        }

        public void Dispose()
        {
            OnTrigger = null;
            // Clears the renderer's sprite and empties the clip table.
            _spriteRenderer.sprite = null;
            _animations.Clear();
        }
    }
}
