/*
 * Maps index 0–25 to a letter A–Z; any other index gives "I" plus the number, for example 30 gives
 * "I30".
 */
namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    public static class GenerateInputChar
    {
        public static string InputName(int index)
        {
            if (index < 26)
            {
                return ((char)('A' + index)).ToString();
            }

            return string.Format("I{0}",index);
        }
    }
}
