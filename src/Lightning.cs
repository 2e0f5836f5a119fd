/*
 * Loads lightning frame lists from a parameters file and, when no chase object exists, logs a
 * lightning request made of a random frame set number, the lightning type and the sound flag.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Lightning
{
  public static List<List<float>> frames;
  
  /* Lightnings loader */
  public static void LoadFrames()
  {
    //Create vars table
    Dictionary<string, string> tempFrames = 
      new Dictionary<string, string>();
    
    // frames is only created when the file is read, so CallLightning needs a successful LoadFrames
    // first.
    if (World.ReadFile("poltergeists/lightnings", tempFrames, string.Empty, false))
    {
      frames = new List<List<float>>();
      foreach (KeyValuePair<string, string> entry in tempFrames)
      {
        int[] splittedLightning = Parsing.ConvertStringToArrayInt(entry.Value);
        
        List<float> oneHitFrames = new List<float>();
        for (int fId = 0; fId < splittedLightning.Length; fId++)
        {
          // A stored value of 255 with World.GamePercent at 1 becomes 1, and 51 becomes 0.2.
          float newValue = (splittedLightning[fId] * World.GamePercent) / 255f;
          oneHitFrames.Add(newValue);
        }
        
        frames.Add(oneHitFrames);
      }
    }
  }
  
  /* Call it all and forget */
  public static bool CallLightning(int lightningType, bool withSound)
  {
    if (EnemyCommon.chaseObj == null)
    {
      // The integer Range excludes its top bound, so the number runs from 1 to frames.Count.
      int random = UnityEngine.Random.Range(1, frames.Count + 1);
      World.logger.WriteLine("lightning " +
                         random.ToString(World.invariantCultureInfo) + " " +
                         lightningType.ToString(World.invariantCultureInfo) + " " +
                         withSound.ToString(World.invariantCultureInfo), true);
      return true;
    }
    
    return false;
  }
}
