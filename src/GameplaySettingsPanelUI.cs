/*
 * Section panel with no behaviour beyond the base panel's.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameplaySettingsPanelUI : BaseSectionPanelUI
{
}
