/*
 * Builds int Ids with a 4-bit identifier in the top bits and a 28-bit counter below it, so
 * distinct 4-bit identifiers never share an Id.
 */
namespace Torleren.Platform.Scheduling
{
    public class UniqueSequenceNumberGenerator
    {
        int _identifier;
        int _subNum;

        public int CurrentSequentialNumber
        {
            get { return BuildSequentialNumber(_identifier, _subNum); }
        }

        public int Identifier
        {
            get { return _identifier; }
        }

        public int CurrentSequentialSubNumber
        {
            get { return _subNum; }
        }

        public UniqueSequenceNumberGenerator(int identifier, int subNum)
        {
            _identifier = identifier;
            _subNum = subNum;
        }

        public void UpdateSequentialNumber(int num)
        {
            int identifier;
            int subNum;
            GetSequentialNumberParts(num, out identifier, out subNum);
            UpdateSequentialNumber(identifier, subNum);
        }

        /// <summary>
        /// Only Ids that carry this identifier count, and the counter never moves down.
        /// </summary>
        public void UpdateSequentialNumber(int identifier, int subNum)
        {
            if (identifier == _identifier)
            {
                if (subNum > _subNum)
                {
                    _subNum = subNum;
                }
            }
        }

        public int GetNextSequentialNumber()
        {
            _subNum++;
            _subNum &= 0x0FFFFFFF;

            // Identifier 3 with counter 5 returns 0x30000006. An identifier of 8 or more sets the
            // sign bit, and the counter wraps to 0 after 0x0FFFFFFF.
            return ((_identifier & 0xf) << 28) + _subNum;
        }

        public static void GetSequentialNumberParts(int num, out int identifier, out int subNum)
        {
            // The long mask keeps the top bits of a negative num, so -1 splits into identifier 15
            // and counter 0x0FFFFFFF.
            identifier = (int)((num & 0xF0000000L) >> 28);
            subNum = num & 0x0FFFFFFF;
        }

        public static int BuildSequentialNumber(int identifier, int subNum)
        {
            return ((identifier & 0xF) << 28) + (subNum & 0x0FFFFFFF);
        }
    }
}
