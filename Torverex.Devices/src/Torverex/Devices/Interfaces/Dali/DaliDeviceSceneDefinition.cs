/*
 * Holds per-scene settings for one DALI device as four parallel lists indexed by scene: value,
 * hue, saturation and colour temperature. Any list a constructor is not given is filled with
 * defaults: hue 0, saturation 0, temperature 6000, and value -1 or a given number. The copy
 * constructor clones the lists and overwrites one scene, and Parse and ToString convert the whole
 * set to and from text: four '/'-separated lists joined by '&'.
 */
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Torverex.Devices.Interfaces.Dali
{
    /// <summary>
    /// Because this is a struct with list fields, a plain copy shares the same four lists, so an
    /// element changed through one copy shows through the other. In
    /// default(DaliDeviceSceneDefinition) all four lists are null.
    /// </summary>
    public struct DaliDeviceSceneDefinition
    {
        public List<double> SceneHues;

        public List<double> SceneSaturations;

        public List<double> SceneValues;

        public List<int> SceneTemperatures;

        /// <summary>
        /// Every one of the 16 values becomes init, converted from int to double; Parse passes -1
        /// here to get -1.0 everywhere.
        /// </summary>
        public DaliDeviceSceneDefinition(int init)
        {
            SceneValues = new List<double>(16);
            SceneValues.AddRange(Enumerable.Repeat<double>(init, 16));

            SceneHues = new List<double>(16);
            SceneHues.AddRange(Enumerable.Repeat<double>(0, 16));

            SceneSaturations = new List<double>(16);
            SceneSaturations.AddRange(Enumerable.Repeat<double>(0, 16));

            SceneTemperatures = new List<int>(16);
            SceneTemperatures.AddRange(Enumerable.Repeat<int>(6000, 16));
        }

        /// <summary>
        /// New lists are built so the source scene set stays unchanged, then all four fields of
        /// replace are written at replace.Index. An index outside the lists makes the List indexer
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        public DaliDeviceSceneDefinition(DaliDeviceSceneDefinition scene, DaliSceneValue replace)
        {
            SceneValues = new List<double>(scene.SceneValues);
            SceneHues = new List<double>(scene.SceneHues);
            SceneSaturations = new List<double>(scene.SceneSaturations);
            SceneTemperatures = new List<int>(scene.SceneTemperatures);
            SceneValues[replace.Index] = replace.Value;
            SceneHues[replace.Index] = replace.Hue;
            SceneSaturations[replace.Index] = replace.Saturation;
            SceneTemperatures[replace.Index] = replace.Temperature;
        }

        /// <summary>
        /// An array whose length is not DaliAddress.NumScenes is ignored and all 16 values become
        /// -1. A matching array is copied into a new list, so later changes to the array do not
        /// reach this struct.
        /// </summary>
        public DaliDeviceSceneDefinition(double[] initialvalue)
        {
            if (initialvalue.Length == DaliAddress.NumScenes)
                SceneValues = new List<double>(initialvalue);
            else
            {
                SceneValues = new List<double>(16);
                SceneValues.AddRange(Enumerable.Repeat<double>(-1d, 16));
            }
            SceneHues = new List<double>(16);
            SceneHues.AddRange(Enumerable.Repeat<double>(0, 16));

            SceneSaturations = new List<double>(16);
            SceneSaturations.AddRange(Enumerable.Repeat<double>(0, 16));

            SceneTemperatures = new List<int>(16);
            SceneTemperatures.AddRange(Enumerable.Repeat<int>(6000, 16));
        }

        /// <summary>
        /// Each array is checked on its own, so a wrong-length hue array falls back to zeros while
        /// correctly sized saturation and value arrays are still used.
        /// </summary>
        public DaliDeviceSceneDefinition(double[] initialhue, double[] initialsaturation, double[] initialvalue)
        {
            if (initialhue.Length == DaliAddress.NumScenes)
                SceneHues = new List<double>(initialhue);
            else
            {
                SceneHues = new List<double>(16);
                SceneHues.AddRange(Enumerable.Repeat<double>(0, 16));
            }

            if (initialsaturation.Length == DaliAddress.NumScenes)
                SceneSaturations = new List<double>(initialsaturation);
            else
            {
                SceneSaturations = new List<double>(16);
                SceneSaturations.AddRange(Enumerable.Repeat<double>(0, 16));
            }

            if (initialvalue.Length == DaliAddress.NumScenes)
                SceneValues = new List<double>(initialvalue);
            else
            {
                SceneValues = new List<double>(16);
                SceneValues.AddRange(Enumerable.Repeat<double>(-1d, 16));
            }
            SceneTemperatures = new List<int>(16);
            SceneTemperatures.AddRange(Enumerable.Repeat<int>(6000, 16));
        }
        public DaliDeviceSceneDefinition(double[] initialvalue, int[] initialTemperature)
        {
            if (initialvalue.Length == DaliAddress.NumScenes)
                SceneValues = new List<double>(initialvalue);
            else
            {
                SceneValues = new List<double>(16);
                SceneValues.AddRange(Enumerable.Repeat<double>(-1d, 16));
            }
            if (initialTemperature.Length == DaliAddress.NumScenes)
                SceneTemperatures = new List<int>(initialTemperature);
            else
            {
                SceneTemperatures = new List<int>(16);
                SceneTemperatures.AddRange(Enumerable.Repeat<int>(6000, 16));
            }
            SceneHues = new List<double>(16);
            SceneHues.AddRange(Enumerable.Repeat<double>(0, 16));

            SceneSaturations = new List<double>(16);
            SceneSaturations.AddRange(Enumerable.Repeat<double>(0, 16));
        }

        public static DaliDeviceSceneDefinition Parse(string input)
        {
            // Only '&' segments with at least NumScenes '/' parts are kept. ToString puts a '/'
            // after every item and a '&' after every list, so 16 values split into 17 parts with
            // an empty last one. The empty segment after the final '&' has a single part and is
            // dropped.
            string[] values = input.Split('&');
            List<string[]> strValues = new List<string[]>();
            foreach (string v in values)
            {
                string[] s = v.Split('/');
                if (s.Length >= DaliAddress.NumScenes)
                    strValues.Add(s);
            }
            DaliDeviceSceneDefinition ret = new DaliDeviceSceneDefinition(-1);
            // Exactly four usable segments are needed, read in the order value, hue, saturation,
            // temperature. Any other count returns value -1 in every scene, with default hue,
            // saturation and temperature.
            if (strValues.Count != 4)
                return ret;

            for (int i = 0; i < DaliAddress.NumScenes; i++)
            {
                double value = -1, hue = 0, sat = 0;
                int temp = 6000;
                // The parses run in order and stop at the first failure. For example, if the hue
                // text is not a number, the parsed value is kept while hue, saturation and
                // temperature stay at 0, 0 and 6000.
                try
                {
                    value = double.Parse(strValues[0][i], System.Globalization.CultureInfo.InvariantCulture);
                    hue = double.Parse(strValues[1][i], System.Globalization.CultureInfo.InvariantCulture);
                    sat = double.Parse(strValues[2][i], System.Globalization.CultureInfo.InvariantCulture);
                    temp = int.Parse(strValues[3][i], System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                }

                ret.SceneValues[i] = value;
                ret.SceneHues[i] = hue;
                ret.SceneSaturations[i] = sat;
                ret.SceneTemperatures[i] = temp;
            }
            return ret;
        }

        override public string ToString()
        {
            // A null list leaves its section empty. Parse then drops that section, finds fewer
            // than four, and falls back to defaults.
            string ret = string.Empty;
            if (SceneValues != null)
                foreach (double v in SceneValues)
                    ret += v.ToString(CultureInfo.InvariantCulture) + "/";

            ret += "&";

            if (SceneHues != null)
                foreach (double v in SceneHues)
                    ret += v.ToString(CultureInfo.InvariantCulture) + "/";

            ret += "&";

            if (SceneSaturations != null)
                foreach (double v in SceneSaturations)
                    ret += v.ToString(CultureInfo.InvariantCulture) + "/";

            ret += "&";

            if (SceneTemperatures != null)
                foreach (int v in SceneTemperatures)
                    ret += v.ToString(CultureInfo.InvariantCulture) + "/";
            ret += "&";

            return ret;
        }
    }
}
