/*
 * Contract for a signal that passes untyped argument arrays to listeners. Each callback receives
 * the signal itself and the args, and GetTypes returns a list of Type values.
 */
using System;
using System.Collections.Generic;

namespace LansaLix
{
    public interface IBaseSignal
    {
        void Dispatch(object[] args);
        
        void AddListener(Action<IBaseSignal, object[]> callback);
        
        void AddOnce(Action<IBaseSignal, object[]> callback);
        
        void RemoveListener(Action<IBaseSignal, object[]> callback);
        
        void RemoveAllListeners();

        List<Type> GetTypes();
    }
}
