// The generated Pack code names the context unqualified in every namespace (LansaLix.Ares, LansaLix, ...),
// while FlatBufferContextObjStack names it LansaLix.Ares.Networking.IFlatBufferContext.
global using IFlatBufferContext = LansaLix.Ares.Networking.IFlatBufferContext;

using System.Collections.Generic;

namespace LansaLix.Ares.Networking
{
    /// <summary>
    /// Passed down through every Pack call, so a table being packed can find the objects that
    /// enclose it (FlatBufferContextObjStack keeps them as a stack). May be null.
    /// </summary>
    public interface IFlatBufferContext
    {
        IReadOnlyList<object> ObjStack { get; }
        void Push(object obj);
        void Pop(object obj);
        T FindParentObject<T>() where T : class;
    }
}
