/*
 * Holds one record of seven values as a mutable value type: an identifier, a payload, a source, a
 * signed offset and three unsigned counts. The constructor sets every field at once, and each
 * getter and setter pair then reads or replaces a single field directly, with no checks or side
 * effects. Because Sample is a struct, assigning it copies all seven fields, so a setter changes
 * only the copy it is called on.
 */
namespace Telemetry
{
    internal struct Sample
    {
        private Identifier key;

        private Payload body;

        private Source origin;

        /// <summary>
        /// Signed, unlike the three uint fields below, so it can hold negative values.
        /// </summary>
        private int offset;

        /// <summary>
        /// Stored exactly as given: nothing here requires start to be at most end.
        /// </summary>
        private uint start;

        private uint end;

        private uint period;
        [System.Runtime.CompilerServices.SpecialName]
        public Identifier Key()
        {
            return key;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public void SetKey(Identifier value)
        {
            key = value;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public Payload Body()
        {
            return body;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public void SetBody(Payload value)
        {
            body = value;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public Source Origin()
        {
            return origin;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public void SetOrigin(Source value)
        {
            origin = value;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public int Offset()
        {
            return offset;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public void SetOffset(int value)
        {
            offset = value;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public uint Start()
        {
            return start;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public void SetStart(uint value)
        {
            start = value;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public uint End()
        {
            return end;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public void SetEnd(uint value)
        {
            end = value;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public uint Period()
        {
            return period;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public void SetPeriod(uint value)
        {
            period = value;
        }
        /// <summary>
        /// Assigns all seven arguments in field order, whereas default(Sample) leaves every field
        /// at its default value.
        /// </summary>
        public Sample(Identifier key, Payload body, Source origin, int offset, uint start, uint end, uint period)
        {
            this.key = key;
            this.body = body;
            this.origin = origin;
            this.offset = offset;
            this.start = start;
            this.end = end;
            this.period = period;
        }
    }
}
