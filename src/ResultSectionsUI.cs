/*
 * Results screen container whose cancel action does nothing until EnableCancel is called. After
 * that, cancel hides it and fades to a scene reload. EnableCancel also shows the bottom hint
 * objects and refreshes layout.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResultSectionsUI : SectionsUI
{
    public ResultsPanelUI ResultsPanelUI;
    
    public GameObject[] EnableBottomTexts;

    private bool allowCancelToBack;

    public void EnableCancel()
    {
        allowCancelToBack = true;
        foreach (var text in EnableBottomTexts)
            text.SetActive(true);
        UIUtils.UpdateCanvases(transform);
    }

    /// <summary>
    /// Replaces the base behaviour of always hiding; before EnableCancel a cancel press is ignored.
    /// </summary>
    public override void CancelAction()
    {
        if (allowCancelToBack)
        {
            Hide();
            StartCoroutine(Singleton<GameManager>.Instance.FadeThenReloadScene());
        }
    }
}
