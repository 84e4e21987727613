/*
 * Shares one pool of stacks per element type. Returned stacks are cleared, and GetIfNull borrows a
 * stack only when the given variable is null.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    public static class StackPool<T>
    {
        private static ObjectPool<Stack<T>> pool = new ObjectPool<Stack<T>>(() => new Stack<T>(), stack => stack.Clear());

        public static Stack<T> Get()
        {
            return pool.Get();
        }

        public static void Return(Stack<T> obj)
        {
            pool.Return(obj);
        }

        public static void GetIfNull(ref Stack<T> stack)
        {
            if (stack == null)
                stack = Get();
        }
    }

}
