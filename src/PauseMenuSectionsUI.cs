/*
 * Pause menu that, when no UI context is current and Pause is performed, pauses the game and shows
 * itself if a level is loaded and the game isn't already paused; otherwise it takes the back-out
 * path. Hiding always unpauses with this object.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseMenuSectionsUI : SectionsUI
{
    public override void Hide()
    {
        base.Hide();
        Singleton<GameManager>.Instance.Unpause(gameObject);
    }

    public override void Update()
    {
        if (Singleton<UIManager>.Instance.CurrentContext == null)
        {
            if (Actions.Default.Pause.WasPerformedThisFrame())
            {
                if (!Singleton<GameManager>.Instance.Paused && Singleton<RunManager>.Instance.CurrentLevel != null)
                {
                    Singleton<GameManager>.Instance.Pause(gameObject);
                    Show();
                    // Returning skips base.Update on the frame the menu opens.
                    return;
                }
                else
                {
                    // Reached when already paused or when no level is loaded.
                    ForceChildSelected();
                    HideOnBack();
                    UpdateFade(5);
                }
            }
        }

        base.Update();
    }
}
