namespace ProjectAutomata
{
    /// <summary>
    /// Pair of values read as obj1 and obj2; the game's files in this namespace use it where they
    /// write Tuple.
    /// </summary>
    public class Tuple<T1, T2>
    {
        public T1 obj1;
        public T2 obj2;

        public Tuple(T1 obj1, T2 obj2)
        {
            this.obj1 = obj1;
            this.obj2 = obj2;
        }
    }

    /// <summary>
    /// Three values read as obj1, obj2 and obj3.
    /// </summary>
    public class Tuple<T1, T2, T3>
    {
        public T1 obj1;
        public T2 obj2;
        public T3 obj3;

        public Tuple(T1 obj1, T2 obj2, T3 obj3)
        {
            this.obj1 = obj1;
            this.obj2 = obj2;
            this.obj3 = obj3;
        }
    }
}
