/*
 * Declares a key-value store contract: typed loads for string, int, double, bool and DateTime take
 * a default value, generic Load and Save handle other types, and Contains and Remove check and
 * drop keys.
 */
using System;
using Seldania;
using Newtonsoft.Json;

namespace Seldania
{
    public interface IDataBag
    {
        bool Contains(string key);
        
        T Load<T>(string key);
        string Load(string key, string defaultValue);
        int Load(string key, int defaultValue);
        double Load(string key, double defaultValue);
        bool Load(string key, bool defaultValue);
        DateTime Load(string key, DateTime defaultValue);
        
        void Save<T>(string key, T value);
        void Save(string key, string value);
        void Save(string key, int value);
        void Save(string key, double value);
        void Save(string key, bool value);
        void Save(string key, DateTime value);
        
        void Remove(string key);
    }
}
