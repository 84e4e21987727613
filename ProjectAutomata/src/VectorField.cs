/*
 * Stores a byte per tile of a World.Size-square grid at flat index y * w + x, with whole-byte and
 * single-bit access. Init must run first. Flat indices out of range are ignored by setters and
 * read as 0 or false.
 */
namespace ProjectAutomata {
    public class VectorField {
        public byte[] field;
        public int w;
        public int h;
        
        public void Init() {
            this.w = World.Size;
            this.h = World.Size;
            field = new byte[w * h];
        }
        
        public void Set(int index, byte val) {
            if(index < 0 || index >= field.Length)
                return;
            field[index] = val;
        }

        public void SetBit(int index, byte n, bool val) {
            if(index < 0 || index >= field.Length)
                return;
            // n selects bit 0 to 7: for n 2 the mask is 4, so setting ORs in 4 and clearing ANDs
            // with 251.
            byte mask = (byte) (1 << n);
            if(val) field[index] |= mask;
            else field[index] &= (byte) ~mask;
        }
        
        public void Set(int x, int y, byte val) => Set(y * w + x, val);
        public void SetBit(int x, int y, byte n, bool val) => SetBit(y * w + x, n, val);

        public byte Get(int x, int y) => Get(y * w + x);

        public byte Get(int index) {
            if(index < 0 || index >= field.Length)
                return 0;
            return field[index];
        }

        public bool GetBit(int index, int n) {
            if(index < 0 || index >= field.Length)
                return false;
            byte mask = (byte) (1 << n);
            return (field[index] & mask) != 0;
        }
        
        public bool GetBit(int x, int y, int n) => GetBit(y * w + x, n);
    }
}
