/*
 * Base for a UI panel that joins the UIManager context stack when shown and leaves it when hidden.
 * Its CanvasGroup's alpha, raycast blocking and interactivity follow that visibility. The
 * CanvasGroup is fetched in OnEnable, so Show, Hide and UpdateFade depend on OnEnable having run
 * first.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UIContext : MonoBehaviour
{
    public bool AllowInput = true;

    protected bool isVisible = false;
    
    [System.NonSerialized]
    public CanvasGroup CanvasGroup;
    
    public bool IsCurrentContext => Singleton<UIManager>.Instance.CurrentContext == this;
    
    public PlayerInputActions Actions => Singleton<InputManager>.Instance.Actions;

    public virtual void OnEnable()
    {
        if (CanvasGroup == null) CanvasGroup = GetComponent<CanvasGroup>();
    }



    public void UpdateFade( float smooth = 5f )
    {
        // Uses unscaled time so fades still run when Time.timeScale is 0.
        if (isVisible)
            CanvasGroup.alpha = Mathf.Min( 1, CanvasGroup.alpha + Time.unscaledDeltaTime * smooth );
        else
            CanvasGroup.alpha = Mathf.Max( 0, CanvasGroup.alpha - Time.unscaledDeltaTime * smooth );

        // Input turns on halfway through a fade: at smooth 5, a fade from 0 reaches 0.5 after 0.1
        // s.
        AllowInput = (CanvasGroup.alpha > .5f);
        CanvasGroup.blocksRaycasts = AllowInput;
        CanvasGroup.interactable = AllowInput;
    }



    public void ForceChildSelected()
    {
        // Acts only when this is the top context and nothing is selected, then selects the first
        // interactable child Selectable.
        if ( AllowInput && Singleton<UIManager>.Instance.CurrentContext == this
            && Singleton<UIManager>.Instance.EventSystem.currentSelectedGameObject == null)
            Singleton<UIManager>.Instance.EventSystem.SetSelectedGameObject( GetComponentsInChildren<Selectable>().Where(s => s.interactable ).FirstOrDefault()?.gameObject );
    }

    public virtual void Show()
    {
        CanvasGroup.blocksRaycasts = true;
        CanvasGroup.interactable = true;
        Singleton<UIManager>.Instance.PushContext( this );
        Singleton<UIManager>.Instance.EventSystem.SetSelectedGameObject( GetComponentInChildren<Selectable>()?.gameObject );

        isVisible = true;
        AllowInput = true;
    }

    public virtual void Hide()
    {
        CanvasGroup.blocksRaycasts = false;
        CanvasGroup.interactable = false;
        Singleton<UIManager>.Instance.RemoveContext(this);
        Singleton<UIManager>.Instance.EventSystem.SetSelectedGameObject(null);

        isVisible = false;
        AllowInput = false;
    }

    public void HideOnBack()
    {
        if (IsCurrentContext && Singleton<UIManager>.Instance.EventSystem.enabled)
        {
            // Cancel hides this context while it is visible and on top, and asks GameManager to
            // unpause on behalf of this object.
            if (Actions.UI.Cancel.triggered && isVisible)
            {
                Hide();
                Singleton<GameManager>.Instance.Unpause(gameObject);
            }
        }
    }

}
