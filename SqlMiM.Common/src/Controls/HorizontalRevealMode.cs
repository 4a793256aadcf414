/*
 * Lists the horizontal directions a reveal can run, including none.
 */
namespace SqlMiM.Common.Controls
{
  public enum HorizontalRevealMode
  {
    None,
    FromLeftToRight,
    FromRightToLeft,
    FromCenterToEdge
  }
}
