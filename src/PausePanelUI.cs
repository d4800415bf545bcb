/*
 * Pause panel whose buttons unpause and close the sections UI, unpause and open the character
 * details view, or fade and reload the scene. Hidden is recomputed every frame from whether a
 * level is loaded, so paging skips the panel outside a level.
 */
using UnityEngine;
using UnityEngine.UI;

public class PausePanelUI : BaseSectionPanelUI
{
    public Button UnpauseButton;
    public Button SpellsButton;
    public Button ReturnToMainButton;

    public override void Initialize(SectionsUI sectionsUI, Button sectionButton)
    {
        base.Initialize(sectionsUI, sectionButton);

        Hidden = Singleton<RunManager>.Instance.CurrentLevel == null;
        
        UnpauseButton.onClick.AddListener(() =>
        {
            // Unpause is keyed on the owning sections UI's object, matching the object the pause
            // menu pauses with.
            Singleton<GameManager>.Instance.Unpause(SectionsUI.gameObject);
            SectionsUI.Hide();
        });

        SpellsButton.onClick.AddListener(() =>
        {
            Singleton<GameManager>.Instance.Unpause(SectionsUI.gameObject);
            SectionsUI.Hide();
            FindObjectOfType<CharacterDetailsUI>().Show();
        });

        ReturnToMainButton.onClick.AddListener(() =>
        {
            // Started on this component, so the fade-and-reload coroutine lives as long as this
            // panel.
            StartCoroutine(Singleton<GameManager>.Instance.FadeThenReloadScene());
        });
    }

    public override void Update()
    {
        Hidden = Singleton<RunManager>.Instance.CurrentLevel == null;
        base.Update();
    }
}
