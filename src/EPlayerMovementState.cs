/// <summary>
/// The player's movement modes, plus Scripted while a jump pad has control and Dead.
/// </summary>
public enum EPlayerMovementState
{
    ZipZap,
    Gravity,
    JumpDash,
    Scripted,
    Dead
}
