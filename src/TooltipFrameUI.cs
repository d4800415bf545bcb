/*
 * Singleton tooltip frame that shows either formatted text or a supplied content object, and
 * follows a target Transform on screen. Show raises the animator's Visible flag. Hide lowers it
 * only when given the Transform currently attached, so a hide from an old target cannot close a
 * newer tooltip. Each frame the target's screen position is mapped onto the rectangle between
 * BottomLeft and TopRight.
 */
using TMPro;
using UnityEngine;

public class TooltipFrameUI : Singleton<TooltipFrameUI>
{
    public Canvas Canvas;
    public Transform BottomLeft;
    public Transform TopRight;
    public TextMeshProUGUI Text;

    private Transform attachTo;
    private Animator animator;

    public Camera Camera;
    private Vector3[] corners = new Vector3[4];
    private Transform content;

    private void OnEnable()
    {
        animator = GetComponent<Animator>();
        // Starts fully transparent; after this the animator drives visibility.
        GetComponent<CanvasGroup>().alpha = 0;
    }

    public void Show(Transform attachTo, string title, string description, string button, bool canInteract)
    {

        // Cyan when interaction is possible, pink otherwise; the title is also drawn at 1.5 size.
        var coloredButton = StringUtils.WithColor(button, canInteract ? ColorUtils.Cyan : ColorUtils.Pink);
        var coloredTitle = StringUtils.WithSize(StringUtils.WithColor(title, canInteract ? ColorUtils.Cyan : ColorUtils.Pink), 1.5f);
        var text = coloredButton + "\n" + coloredTitle + "\n" + description;

        Show(attachTo, text);
    }

    public void Show(Transform attachTo, string text)
    {
        this.attachTo = attachTo;
        // Content hosted through the other overload is destroyed before switching to text.
        if (content != null)
        {
            DestroyImmediate(content.gameObject);
        }
        content = null;
        Text.text = text;
        Text.gameObject.SetActive(true);
        UIUtils.UpdateCanvases(transform);
        animator.SetBool("Visible", true);
    }

    public void Show(Transform attachTo, Transform content)
    {
        // The previous content is destroyed unless the same object is passed again. The new
        // content is reparented under the frame, which then owns and later destroys it.
        if (this.content != null && this.content != content)
        {
            DestroyImmediate(this.content.gameObject);
        }

        this.attachTo = attachTo;
        this.content = content;
        content.SetParent(transform);

        UIUtils.UpdateCanvases(transform);
        animator.SetBool("Visible", true);

        Text.gameObject.SetActive(false);
    }

    public void Hide(Transform detachFrom)
    {
        // Hides from any other target are ignored.
        if (attachTo != detachFrom)
        {
            return;
        }
        animator.SetBool("Visible", false);
    }

    void Update()
    {
        if (attachTo == null)
        {
            return;
        }

        var attachToScreenPoint = Camera.WorldToScreenPoint(attachTo.position);
        // Example: a target at the centre of a 1920×1080 screen gives t = (0.5, 0.5), so the frame
        // sits midway between BottomLeft and TopRight, keeping its own z. attachTo is not cleared
        // on Hide, so the frame keeps following while it fades out.
        var t = new Vector3(attachToScreenPoint.x / Screen.width, attachToScreenPoint.y / Screen.height, 0);
        transform.position = new Vector3(Mathf.Lerp(BottomLeft.position.x, TopRight.position.x, t.x), Mathf.Lerp(BottomLeft.position.y, TopRight.position.y, t.y), transform.position.z);
    }
}
