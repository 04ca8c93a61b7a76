/*
 * Builds a full-screen fader and runs a cover, hold, uncover cycle with DOTween tweens, raising
 * FadeEvent when each half ends.
 */
using DG.Tweening;
using UnityEngine;

namespace EduUtils.Visual.FadeScreen
{
    public enum FadeState
    {
        INVISIBLE,
        VISIBLE,
        BLACK = VISIBLE
    }

    /// <summary>
    /// A full screen sprite that fades the scene out and in again
    /// </summary>
    public class FadeScreen : MonoBehaviour
    {
        public delegate void FadeDelegate(FadeScreen target, FadeState state);

        public event FadeDelegate FadeEvent;

        SpriteRenderer screen;

        public static FadeScreen CreateFadeScreen(FadeState state, string sortingLayer)
        {
            GameObject screenObject = new GameObject("FadeScreen");
            screenObject.transform.localScale = new Vector3(100, 100, 1);
            FadeScreen fadeScreen = screenObject.AddComponent<FadeScreen>();
            fadeScreen.screen = screenObject.AddComponent<SpriteRenderer>();
            fadeScreen.screen.sortingLayerName = sortingLayer;
            // Clear has alpha 0 and black alpha 1, the two ends between which DOFade moves the
            // alpha.
            fadeScreen.screen.color = state == FadeState.INVISIBLE ? Color.clear : Color.black;
            return fadeScreen;
        }

        /// <summary>
        /// Covers the screen (VISIBLE), holds, and uncovers it (INVISIBLE)
        /// </summary>
        public void FadeInOut(float fadeTime, float holdTime)
        {
            // The uncovering tween is made only once covering completes, and SetDelay holds the
            // black screen first. VISIBLE fires after fadeTime and INVISIBLE after
            // 2×fadeTime+holdTime: a fadeTime of 0.5 with a holdTime of 1 gives 0.5 s and 2 s.
            screen.DOFade(1, fadeTime).SetEase(Ease.Linear).OnComplete(() =>
            {
                FadeEvent?.Invoke(this, FadeState.VISIBLE);
                screen.DOFade(0, fadeTime).SetEase(Ease.Linear).SetDelay(holdTime).OnComplete(() =>
                {
                    FadeEvent?.Invoke(this, FadeState.INVISIBLE);
                });
            });
        }
    }
}
