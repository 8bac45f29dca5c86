/*
 * Camera tuning asset created from the asset menu, holding private serialized fields edited in the
 * Inspector. Each field is exposed through a read-only property that returns it unchanged, so
 * other code reads the values without altering them. Damping values span 0 to 20, and offset and
 * deadzone fractions span 0 to 0.5. Range only limits the Inspector slider, so values written by
 * other means are not clamped here.
 */
using UnityEngine;


[CreateAssetMenu(menuName = "Artemis/Camera/PlayerFollowCameraOptions")]
public class PlayerFollowCameraOptions : ScriptableObject
{
    /// <summary>
    /// Chooses how drag mode is entered outside combat; Disabled is the first member, so a newly
    /// created asset starts with it selected.
    /// </summary>
    public enum ActivateStyle
    {
        Disabled,
        ClickAndHold,
        ClickToToggle,
    }

    public bool UseDeadzoneWhileTargeting => useDeadzoneWhileTargeting;
    public ActivateStyle DragActivationStyle => dragActivationStyle;
    public float HorzDampingDefault => horzDampingDefault;
    public float VertDampingDefault => vertDampingDefault;
    public float HorzDampingDragMode => horzDampingDragMode;
    public float VertDampingDragMode => vertDampingDragMode;
    public float HorzDampingDragModeTargeting => horzDampingDragModeTargeting;
    public float VertDampingDragModeTargeting => vertDampingDragModeTargeting;
    public float HorzOffsetPercentMax => horzOffsetPercentMax;
    public float VertOffsetPercentMax => vertOffsetPercentMax;
    public float TotemHorzOffsetPercentMax => totemHorzOffsetPercentMax;
    public float TotemVertOffsetPercentMax => totemVertOffsetPercentMax;
    public float HorzDeadzonePercentInner => horzDeadzonePercentInner;
    public float VertDeadzonePercentInner => vertDeadzonePercentInner;
    public float HorzDeadzonePercentOuter => horzDeadzonePercentOuter;
    public float VertDeadzonePercentOuter => vertDeadzonePercentOuter;

    [Tooltip("How Camera Dragging is Activated when not in combat")]
    [SerializeField] private ActivateStyle dragActivationStyle;
    [Space]
    [Tooltip("If deadzones disabled, targeting will use normal always-on drag behavior")]
    [SerializeField] private bool useDeadzoneWhileTargeting;

    /// <summary>
    /// Damping is stored per axis in three pairs (default, drag mode, drag mode while targeting),
    /// so horizontal and vertical following can be tuned separately; 0 means the camera follows
    /// with no interpolation.
    /// </summary>
    [Space]
    [Tooltip
        (
        "Default Follow Camera Interp Speed.\n\n" +
        "    Zero = No Interp\n" +
        "> Zero = Slower, Smoother Interp"
        )]
    [Range(0f, 20f)]
    [SerializeField] private float horzDampingDefault;
    [Tooltip
        (
        "Default Follow Camera Interp Speed.\n\n" +
        "    Zero = No Interp\n" +
        "> Zero = Slower, Smoother Interp"
        )]
    [Range(0f, 20f)]
    [SerializeField] private float vertDampingDefault;

    [Space]
    [Tooltip
        (
        "Drag Mode Follow Camera Speed.\n\n" +
        "    Zero = No Interp\n" +
        "> Zero = Slower, Smoother Interp"
        )]
    [Range(0f, 20f)]
    [SerializeField] private float horzDampingDragMode;
    [Tooltip
        (
        "Drag Mode Follow Camera Speed.\n\n" +
        "    Zero = No Interp\n" +
        "> Zero = Slower, Smoother Interp"
        )]
    [Range(0f, 20f)]
    [SerializeField] private float vertDampingDragMode;
    
    [Tooltip
        (
        "Drag Mode Follow Camera Speed When Targeting.\n\n" +
        "    Zero = No Interp\n" +
        "> Zero = Slower, Smoother Interp"
        )]
    [Range(0f, 20f)]
    [SerializeField] private float horzDampingDragModeTargeting;
    [Tooltip
        (
        "Drag Mode Follow Camera Speed When Targeting.\n\n" +
        "    Zero = No Interp\n" +
        "> Zero = Slower, Smoother Interp"
        )]
    [Range(0f, 20f)]
    [SerializeField] private float vertDampingDragModeTargeting;

    /// <summary>
    /// These are fractions despite the percent wording: on the tooltip's scale, 0.25 on a
    /// 1920-pixel-wide screen is 0.25 × 1920 = 480 pixels to each side of the player, and 0.5
    /// reaches 960 pixels, the screen edge.
    /// </summary>
    [Space]
    [Tooltip
        (
        "+/- Max allowed Horizontal offset from Player as a percent of Screen Resolution\n\n" +
        "  0% = No Offset.\n" +
        "50% = Offset Player as far as edge of Screen." 
        )]
    [Range(0f, 0.5f)]
    [SerializeField] private float horzOffsetPercentMax;
    [Tooltip
        (
        "+/- Max allowed Vertical offset from Player as a percent of Screen Resolution\n\n" +
        "  0% = No Offset.\n" +
        "50% = Offset Player as far as edge of Screen."
        )]
    [Range(0f, 0.5f)]
    [SerializeField] private float vertOffsetPercentMax;

    /// <summary>
    /// Same 0 to 0.5 scale as the player offsets above, but kept as a separate pair for totems.
    /// </summary>
    [Space]
    [Tooltip
        (
        "+/- Max allowed Horizontal offset from Player as a percent of Screen Resolution for totems\n\n" +
        "  0% = No Offset.\n" +
        "50% = Offset Player as far as edge of Screen."
        )]
    [Range(0f, 0.5f)]
    [SerializeField] private float totemHorzOffsetPercentMax;
    [Tooltip
        (
        "+/- Max allowed Vertical offset from Player as a percent of Screen Resolution for totems\n\n" +
        "  0% = No Offset.\n" +
        "50% = Offset Player as far as edge of Screen."
        )]
    [Range(0f, 0.5f)]
    [SerializeField] private float totemVertOffsetPercentMax;
    
    /// <summary>
    /// Inner and outer deadzones form two thresholds: drag mode turns off inside the inner one and
    /// on outside the outer one. For example, inner 0.1 and outer 0.2 on a 1080-pixel-tall screen
    /// give 108 and 216 pixels, and neither rule applies between them. Nothing here makes inner no
    /// larger than outer.
    /// </summary>
    [Space]
    [Tooltip
        (
        "+/- Horizontal Deadzone around Player as a percent of Screen Resolution.\n\n" +
        "Drag Mode turns OFF when INSIDE this Zone.\n\n" +
        "  0% = No Deadzone.\n" +
        "50% = The Whole Screen is a Deadzone."
        )]
    [Range(0f, 0.5f)]
    [SerializeField] private float horzDeadzonePercentInner;
    [Tooltip
        (
        "+/- Vertical Deadzone around Player as a percent of Screen Resolution\n\n" +
        "Drag Mode turns OFF when INSIDE this Zone.\n\n" +
        "  0% = No Deadzone.\n" +
        "50% = The Whole Screen is a Deadzone."
        )]
    [Range(0f, 0.5f)]
    [SerializeField] private float vertDeadzonePercentInner;
    
    /// <summary>
    /// At 0.5 the outer zone covers the whole screen, so no position lies outside it.
    /// </summary>
    [Space]
    [Tooltip
        (
        "+/- Horizontal Deadzone around Player as a percent of Screen Resolution\n\n" +
        "Drag Mode turns ON when OUTSIDE this Zone.\n\n" +
        "  0% = No Deadzone.\n" +
        "50% = The Whole Screen is a Deadzone."
        )]
    [Range(0f, 0.5f)]
    [SerializeField] private float horzDeadzonePercentOuter;
    [Tooltip
        (
        "+/- Vertical Deadzone around Player as a percent of Screen Resolution.\n\n" +
        "Drag Mode turns ON when OUTSIDE this Zone.\n\n" +
        "  0% = No Deadzone.\n" +
        "50% = The Whole Screen is a Deadzone."
        )]
    [Range(0f, 0.5f)]
    [SerializeField] private float vertDeadzonePercentOuter;

}
