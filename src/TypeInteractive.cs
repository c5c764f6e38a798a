// Which pointer events change the colour: hover, press, or both.
public enum TypeInteractive
{
    Enter,
    Down,
    All
}
