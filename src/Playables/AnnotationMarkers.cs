/*
 * Timeline markers that carry a title, description and display colour for editor annotation. Two
 * subclasses also act as notifications, so receivers can react at ability fire and impact points.
 */
using System.ComponentModel;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace LansaLix.Playables;

[DisplayName("Annotation")]
[CustomStyle("AnnotationStyle")]
public class AnnotationMarker : Marker
{
    public string title;

    [TextArea(10, 15)]
    public string description;

    public Color color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
    public bool showLineOverlay = true;
}

[DisplayName("AbilityFire Marker")]
public class AbilityFireMarker : AnnotationMarker, INotification, INotificationOptionProvider
{
    /// <summary>
    /// The Retroactive flag makes Timeline still send the notification when playback jumps past the
    /// marker.
    /// </summary>
    public PropertyName id => new PropertyName();
    public NotificationFlags flags => NotificationFlags.Retroactive;
}

[DisplayName("AbilityImpact Marker")]
public class AbilityImpactMarker : AnnotationMarker, INotification, INotificationOptionProvider
{
    public PropertyName id => new PropertyName();
    public NotificationFlags flags => NotificationFlags.Retroactive;
}
