/*
 * Chooses whether a grid location is given by camera or position number.
 */
namespace ValriRen.NVR.UI.LiveView
{
  public enum CameraGridLocationType
  {
    CameraNumber,
    PositionNumber
  }
}
