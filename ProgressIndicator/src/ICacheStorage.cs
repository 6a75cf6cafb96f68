/*
 * Declares a key-value cache store that keeps string values or objects under a string key with a
 * lifetime in minutes, and lets callers set it up, check, read, update and delete entries.
 */
using System;

namespace ProgressIndicator
{
    public interface ICacheStorage
    {
        //创建表，创建索引
        Tuple<bool, string> Init();

        bool HasKey(string key);

        string Get(string key);
        T Get<T>(string key) where T : new();
        void Add(string key, string value, int durationMinute);
        void Add<T>(string key, T value, int durationMinute) where T : new();        

        void Update(string key, string value);
        void Update<T>(string key, T value) where T : new();

        void Delete(string key);
    }
}
