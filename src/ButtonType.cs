/// <summary>
/// The pad and keyboard buttons the InputHandler routes; the names match its On* messages.
/// </summary>
public enum ButtonType
{
    A, B, X, Y,
    LB, RB, LT, RT,
    Menu, View, ESC,
    Up, Down, Left, Right,
    LeftMove, RightMove
}

/// <summary>
/// The sticks: LNav is the left stick (Navigate), RNav the right one (RightNavigate).
/// </summary>
public enum AxisType
{
    LNav,
    RNav
}
