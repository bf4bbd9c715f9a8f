using System.Collections.Generic;
using System.Linq;
using Torverex.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace A
{
    /// <summary>
    /// Colour value with red, green, blue, temperature and level components.
    /// </summary>
    internal sealed class ColorValue
    {
        public double Red;

        public double Green;

        public double Blue;

        public double Temperature;

        public double Level;

        /// <summary>
        /// copy constructor
        /// </summary>
        public ColorValue(ColorValue source)
        {
            // The source is read directly, so a null source throws NullReferenceException rather
            // than producing a zero colour.
            CopyFrom(source);
        }

        /// <summary>
        /// default constructor
        /// </summary>
        public ColorValue()
        {
            Red = 0;
            Green = 0;
            Blue = 0;
            Temperature = 0;
            Level = 0;
        }

        /// <remarks />
        public double Intensity => DaliGeneric.P(Red, Green, Blue);

        /// <summary>
        /// Copies all components of another colour value into this one.
        /// </summary>
        public void CopyFrom(ColorValue source)
        {
            // Every component is copied, including Temperature and Level, so the two instances
            // hold equal values afterwards but share no state.
            Red = source.Red;
            Green = source.Green;
            Blue = source.Blue;
            Temperature = source.Temperature;
            Level = source.Level;
        }

        /// <summary>
        /// Adds two colour values and assigns the result to the target colour value.
        /// </summary>
        public static void Add(ColorValue result, ColorValue first, ColorValue second)
        {
            result.Red = first.Red + second.Red;
            result.Green = first.Green + second.Green;
            result.Blue = first.Blue + second.Blue;
            result.Temperature = first.Temperature + second.Temperature;
            result.Level = first.Level + second.Level;
        }

        /// <summary>
        /// Subtracts two colour values and assigns the result to the target colour value.
        /// </summary>
        public static void Subtract(ColorValue result, ColorValue first, ColorValue second)
        {
            result.Red = first.Red - second.Red;
            result.Green = first.Green - second.Green;
            result.Blue = first.Blue - second.Blue;
            result.Temperature = first.Temperature - second.Temperature;
            result.Level = first.Level - second.Level;
        }

        /// <summary>
        /// Sets the temperature component.
        /// </summary>
        public void SetTemperature(double temperature)
        {
            Temperature = temperature;
        }

        /// <summary>
        /// Sets the red, green and blue components.
        /// </summary>
        public void SetRgb(double red, double green, double blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        public void SetLevel(double level)
        {
            Level = level;
        }

        public void SetLevelAndTemperature(double level, double temperature)
        {
            Level = level;
            Temperature = temperature;
        }

        /// <summary>
        /// Lightness is stored twice: once through the RGB conversion and once directly as Level,
        /// so Level follows the HSL lightness, not the resulting RGB.
        /// </summary>
        public void SetHsl(double hue, double saturation, double lightness)
        {
            double red;
            double green;
            double blue;
            DaliGeneric.HslToRgb(hue, saturation, lightness, out red, out green, out blue);

            SetRgb(red, green, blue);

            // This runs after SetRgb and overwrites Level with lightness, whatever value Level
            // held before.
            SetLevel(lightness);
        }

        public enum ColorSpace
        {
            Rgb,
            Hsl,
            Temperature
        }

        /// <summary>
        /// Constrains a value to lie between two further values.
        /// </summary>
        /// <returns>Returns value if it lies between min and max, else the respective boundary value (min, max).</returns>	
        /// <param name="value">Value to be constraint.</param>
        /// <param name="min">Minimum value.</param>
        /// <param name="max">Maximum value.</param>		
        public static double Clamp(double value, double min, double max)
        {
            // CompareTo orders NaN below every number, so a NaN value returns min instead of
            // passing through as NaN.
            if (value.CompareTo(min) < 0)
            {
                return min;
            }

            // A value equal to max is returned unchanged, so both bounds are inclusive.
            if (value.CompareTo(max) <= 0)
            {
                return value;
            }

            return max;
        }

        /// <summary>
        /// Resets all components to zero.
        /// </summary>
        public void Clear()
        {
            Red = 0;
            Green = 0;
            Blue = 0;
            Temperature = 0;
            Level = 0;
        }
    }

    /// <summary>
    /// Generic Engine task
    /// </summary>
    internal class EngineTask
    {
        /// <summary>
        /// Task type
        /// </summary>
        private EngineTaskType taskType;

        /// <summary>
        /// destination ID in case of conditional jump
        /// </summary>
        private TaskId jumpToId;

        /// <summary>
        /// Task sequence id
        /// </summary>
        private TaskId id;

        /// <summary>
        /// Task start parameters
        /// </summary>
        private NH.MH startParams;

        /// <summary>
        /// Task parent
        /// </summary>
        private EngineTask parent;

        /// <summary>
        /// Child tasks
        /// </summary>
        public readonly List<EngineTask> Children = new List<EngineTask>();

        /// <summary>
        /// Generic Engine task constructor
        /// </summary>
        /// <param name="id">Engine sequence ID</param>
        /// <param name="jumpToId">jump to this ID</param>
        /// <param name="taskType">Engine task Type</param>
        /// <param name="startParams">Task start parameters</param>
        internal EngineTask(TaskId id, TaskId jumpToId, EngineTaskType taskType, NH.MH startParams)
        {
            // A new task starts as its own root; only AddChild sets a parent.
            Parent = null;
            Id = id;
            JumpToId = jumpToId;
            TaskType = taskType;
            StartParams = startParams;
        }

        public EngineTaskType TaskType
        {
            get => taskType;
            set => taskType = value;
        }

        public TaskId JumpToId
        {
            get => jumpToId;
            set => jumpToId = value;
        }

        public TaskId Id
        {
            get => id;
            set => id = value;
        }

        public NH.MH StartParams
        {
            get => startParams;
            set => startParams = value;
        }

        public EngineTask Parent
        {
            get => parent;
            set => parent = value;
        }

        /// <summary>
        /// Searches the child tasks and their descendants for a task with the given id.
        /// </summary>
        /// <param name="taskId">id of the task to find</param>
        /// <returns>the task found or null</returns>
        public EngineTask FindChild(TaskId taskId)
        {
            for (int index = 0; index < Children.Count; index++)
            {
                EngineTask child = Children[index];
                // Null entries in Children are skipped, so a null added directly to the list does
                // not stop the search.
                if (child == null)
                {
                    continue;
                }

                if (child.Id == taskId)
                {
                    return child;
                }

                EngineTask found = child.FindChild(taskId);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// The child is not removed from an earlier parent's Children, so adding it under a second
        /// parent leaves it listed under both while Parent points only to the last one.
        /// </summary>
        public EngineTask AddChild(EngineTask child)
        {
            Children.Add(child);
            child.Parent = this;
            return child;
        }

        /// <summary>
        /// The search starts at the root's children, so the root task itself is never returned,
        /// even when its id matches.
        /// </summary>
        public EngineTask FindTask(TaskId taskId)
        {
            return GetRoot().FindChild(taskId);
        }

        /// <summary>
        /// This walks up through parents recursively; a cycle in the Parent links would recurse
        /// until the stack overflows.
        /// </summary>
        public EngineTask GetRoot()
        {
            if (Parent != null)
            {
                return Parent.GetRoot();
            }
            return this;
        }

        public virtual void Execute()
        {
        }

        public virtual void Complete()
        {
        }

        /// <summary>
        /// Task identifiers
        /// </summary>
        internal enum TaskId
        {
            /// <summary>
            /// None marks a task with no jump target; FastScanTask passes it to the base
            /// constructor and sets the real target only in Complete.
            /// </summary>
            None = -1,
            Step0 = 0,
            Step1 = 1,
            Step2 = 2,
            Step3 = 3,
            Step4 = 4,
            Step5 = 5,
            Step6 = 6,
            Step7 = 7,
            Step8 = 8,
            Step9 = 9,
            Step10 = 10
        }
    }

    /// <summary>
    /// Fast scan task, chooses the next task depending on whether fast scan devices were found
    /// </summary>
    internal sealed class FastScanTask : EngineTask
    {
        private readonly VWP engine;
        public FastScanTask(TaskId id, EngineTaskType taskType, NH.MH startParams, VWP engine)
            : base(id, TaskId.None, taskType, startParams)
        {
            this.engine = engine;
        }

        public override void Execute()
        {
        }

        /// <summary>
        /// The jump target is decided after scanning: if any fast scan devices were found the task
        /// jumps to Step7, otherwise to Step3.
        /// </summary>
        public override void Complete()
        {
            if (engine.Devices.FastScanDevicesDictionary.Any())
            {
                JumpToId = TaskId.Step7;
                return;
            }
            JumpToId = TaskId.Step3;
        }
    }
}
