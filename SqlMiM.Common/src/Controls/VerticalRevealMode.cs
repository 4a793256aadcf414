/*
 * Lists the vertical directions a reveal can run, including none.
 */
namespace SqlMiM.Common.Controls
{
  public enum VerticalRevealMode
  {
    None,
    FromTopToBottom,
    FromBottomToTop,
    FromCenterToEdge
  }
}
