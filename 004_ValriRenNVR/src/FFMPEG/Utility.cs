/*
 * Reads the frame count from a progress line that starts with "frame=", returning false and 0 when
 * the line does not match that pattern.
 */
using System;

namespace ValriRen.NVR.FFMPEG
{
  public static class Utility
  {
    public static bool ParseFrameNumber(string line, out int number)
    {
      bool result = false;

      number = 0;

      if (!string.IsNullOrWhiteSpace(line) && line.StartsWith("frame="))
      {
        int start_index = line.IndexOf('=');

        if (start_index > -1)
        {
          start_index++;

          // The number is the text between the '=' and the next 'f'. For "frame=  42 fps=25" the
          // slice is "  42 ", which trims to 42.
          int end_index = line.IndexOf('f', start_index);

          if (end_index > -1)
          {
            string text_value = line.Substring(start_index, end_index - start_index);

            if (!string.IsNullOrEmpty(text_value))
            {
              number = Convert.ToInt32(text_value.Trim());
              result = true;
            }
          }
        }
      }

      return result;
    }
  }
}
