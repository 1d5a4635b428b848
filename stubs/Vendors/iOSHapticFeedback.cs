// Stand-in for the iOS haptic feedback plugin: each trigger is reported on stderr.
using System;

public class iOSHapticFeedback
{
    public enum iOSFeedbackType { ImpactLight, ImpactMedium, ImpactHeavy }

    public static iOSHapticFeedback Instance { get; } = new iOSHapticFeedback();

    public void Trigger(iOSFeedbackType feedbackType)
    {
        Console.Error.WriteLine("[haptic] " + feedbackType);
    }
}
