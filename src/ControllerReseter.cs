/*
 * Stores and restores a Transform's local position, rotation and scale as text of the form
 * "Name:p=x,y,z;r=x,y,z,w;s=x,y,z;". MakeParameters writes such a string from the current
 * transform. ParseParameters reads it back into values plus one apply flag per part, and
 * ResetController applies only the flagged parts. FindResetEvent picks, from a set of animation
 * events, the time-zero ResetController event whose string targets a given controller, so writer
 * and reader must agree on the function name and the name prefix.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

public class ControllerReseter : MonoBehaviour
{
  /// <summary>
  /// Entry an animation event can call by name with a string argument; the target is this object's
  /// parent, not this object.
  /// </summary>
  public void ResetController(string parameters)
  {
    ResetController(parameters, transform.parent);
  }

  public static void ResetController(string parameters, Transform controller)
  {
    // A null controller, e.g. when there is no parent, leaves everything untouched.
    if(controller == null)
      return;
    
    bool p_apply = false;
    Vector3 p = Vector3.zero;
    bool r_apply = false;
    Quaternion r = Quaternion.identity;
    bool s_apply = false;
    Vector3 s = Vector3.one;
    
    // Parts missing from the string keep their current local values because their flags stay
    // false.
    ParseParameters(parameters, controller, out p_apply, out p, out r_apply, out r, out s_apply, out s);
    if(p_apply)
      controller.localPosition = p;
    if(r_apply)
      controller.localRotation = r;
    if(s_apply)
      controller.localScale = s;
  }
  
  public static void ParseParameters(string parameters, Transform controller,
      out bool p_apply, out Vector3 p, out bool r_apply, out Quaternion r, out bool s_apply, out Vector3 s)
  {
    // Defaults are set before any early return, so on a null controller or a header mismatch all
    // flags stay false.
    p_apply = false;
    p = Vector3.zero;
    r_apply = false;
    r = Quaternion.identity;
    s_apply = false;
    s = Vector3.one;
    
    if(controller == null)
      return;
    
    // $"ControllerName:p=0,0,0;r=0,0,0,0;s=1,1,1;"
    string header = controller.name + ":";
    // The string must begin with the exact, case-sensitive controller name and a colon; for "Arm",
    // "Arm:p=1,2,3;" matches but "arm:p=1,2,3;" does not.
    if(!parameters.StartsWith(header))
      return;
    parameters = parameters.Substring(header.Length);
    // The trailing ';' yields an empty last piece, which the '=' check skips along with any other
    // piece lacking '='.
    string[] pars = parameters.Split(';');
    CultureInfo inv = CultureInfo.InvariantCulture;
    foreach(string par in pars)
    {
      int param_n = par.IndexOf('=');
      if(param_n == -1)
        continue;
      string p_name = par.Substring(0, param_n).Trim();
      string[] p_values = par.Substring(param_n + 1).Split(',');
      // Unknown names are ignored and a repeated name overwrites earlier values. Too few comma
      // values, or a number float.Parse rejects, throws out of this method. Invariant culture
      // makes '.' the decimal separator, matching MakeParameters.
      switch(p_name)
      {
        case "p":
          p_apply = true;
          p.x = float.Parse(p_values[0].Trim(), inv);
          p.y = float.Parse(p_values[1].Trim(), inv);
          p.z = float.Parse(p_values[2].Trim(), inv);
          break;
        case "r":
          // Components are taken as raw quaternion values without normalising; "r=0,0,0,1" is the
          // identity.
          r_apply = true;
          r.x = float.Parse(p_values[0].Trim(), inv);
          r.y = float.Parse(p_values[1].Trim(), inv);
          r.z = float.Parse(p_values[2].Trim(), inv);
          r.w = float.Parse(p_values[3].Trim(), inv);
          break;
        case "s":
          s_apply = true;
          s.x = float.Parse(p_values[0].Trim(), inv);
          s.y = float.Parse(p_values[1].Trim(), inv);
          s.z = float.Parse(p_values[2].Trim(), inv);
          break;
      }
    }
  }
  
  /// <summary>
  /// Returns the first event at exactly time 0 that calls ResetController and whose string starts
  /// with this controller's header, or null if none does.
  /// </summary>
  public static AnimationEvent FindResetEvent(IEnumerable<AnimationEvent> events, Transform controller)
  {
    if(controller == null)
      return null;
    string header = controller.name + ":";
    foreach(AnimationEvent evt in events)
    {
      if(evt.time != 0)
        continue;
      if(evt.functionName != "ResetController")
        continue;
      if(!evt.stringParameter.StartsWith(header))
        continue;
      return evt;
    }
    return null;
  }
  
  public static string MakeParameters(Transform controller, bool p_apply, bool r_apply, bool s_apply)
  {
    if(controller == null)
      return string.Empty;
    
    // $"ControllerName:p=0,0,0;r=0,0,0,0;s=1,1,1;"
    string header = controller.name + ":";
    CultureInfo inv = CultureInfo.InvariantCulture;
    Vector3 local_pos = controller.localPosition;
    string p = string.Format(inv, "p={0},{1},{2}", local_pos.x, local_pos.y, local_pos.z);
    Quaternion local_rot = controller.localRotation;
    string r = string.Format(inv, "r={0},{1},{2},{3}", local_rot.x, local_rot.y, local_rot.z, local_rot.w);
    Vector3 local_scale = controller.localScale;
    string s = string.Format(inv, "s={0},{1},{2}", local_scale.x, local_scale.y, local_scale.z);
    
    // The flags pick which parts follow the header, each ending in ';'. With only r_apply set, an
    // unrotated "Arm" gives "Arm:r=0,0,0,1;".
    string result = header;
    if(p_apply)
      result += p + ";";
    if(r_apply)
      result += r + ";";
    if(s_apply)
      result += s + ";";
    
    return result;
  }
}
