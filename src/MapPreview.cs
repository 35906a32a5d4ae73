/*
 * Scrolls two UI map panels in an endless linear loop: Awake records their starting anchored
 * positions and targets, each enable starts two looping 4-second tweens, and disabling kills them.
 */
using UnityEngine;
using DG.Tweening;

public class MapPreview : MonoBehaviour {
    
    public RectTransform mapPreview1;

    public RectTransform mapPreview2;

    private Vector2 vStartMap1;

    private Vector2 vStartMap2;

    private Vector2 vEndMap1;

    private Vector2 vEndMap2;

    private Tweener tweenMap1;

    private Tweener tweenMap2;

    void Awake () {
        vStartMap1 = mapPreview1.anchoredPosition;
        vStartMap2 = mapPreview2.anchoredPosition;

        vEndMap1 = vStartMap1;
        vEndMap1.x = -307f;

        vEndMap2 = vStartMap1;
    }

    void OnEnable () {
        // Restart loops jump back to the recorded start, and ChangeStartValue keeps a re-enable
        // from beginning mid-way.
        tweenMap1 = mapPreview1.DOAnchorPos(vEndMap1, 4).ChangeStartValue(vStartMap1).SetLoops(-1).SetEase(Ease.Linear);
        tweenMap2 = mapPreview2.DOAnchorPos(vEndMap2, 4).ChangeStartValue(vStartMap2).SetLoops(-1).SetEase(Ease.Linear);
    }

    void OnDisable () {
        tweenMap1.Kill();
        tweenMap2.Kill();
    }
}
