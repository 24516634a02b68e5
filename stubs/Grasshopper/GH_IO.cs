// Stand-in for the host's file format library (GH_IO): an in-memory chunk of named, optionally
// indexed values that components write to and read back from.
using System;
using System.Collections.Generic;

namespace GH_IO.Serialization
{
  public interface GH_IWriter
  {
    void SetInt32(string itemName, int itemValue);
    void SetBoolean(string itemName, bool itemValue);
    void SetBoolean(string itemName, int itemIndex, bool itemValue);
    void SetDouble(string itemName, double itemValue);
    void SetString(string itemName, string itemValue);
    GH_IWriter CreateChunk(string chunkName, int index);
  }

  public interface GH_IReader
  {
    int GetInt32(string itemName);
    bool GetBoolean(string itemName);
    string GetString(string itemName);
    bool TryGetInt32(string itemName, ref int value);
    bool TryGetBoolean(string itemName, int itemIndex, ref bool value);
    bool TryGetDouble(string itemName, ref double value);
    GH_IReader FindChunk(string chunkName, int index);
  }

  /// <summary>A chunk that can be written and then read back.</summary>
  public class GH_LooseChunk : GH_IWriter, GH_IReader
  {
    private readonly Dictionary<string, object> m_items = new Dictionary<string, object>();
    private readonly Dictionary<string, GH_LooseChunk> m_chunks = new Dictionary<string, GH_LooseChunk>();

    public GH_LooseChunk(string name) { Name = name; }

    public string Name { get; private set; }

    private static string Key(string name, int index) { return name + "[" + index + "]"; }

    public void SetInt32(string itemName, int itemValue) { m_items[itemName] = itemValue; }
    public void SetBoolean(string itemName, bool itemValue) { m_items[itemName] = itemValue; }
    public void SetBoolean(string itemName, int itemIndex, bool itemValue) { m_items[Key(itemName, itemIndex)] = itemValue; }
    public void SetDouble(string itemName, double itemValue) { m_items[itemName] = itemValue; }
    public void SetString(string itemName, string itemValue) { m_items[itemName] = itemValue; }

    public GH_IWriter CreateChunk(string chunkName, int index)
    {
      GH_LooseChunk chunk = new GH_LooseChunk(chunkName);
      m_chunks[Key(chunkName, index)] = chunk;
      return chunk;
    }

    public GH_IReader FindChunk(string chunkName, int index)
    {
      GH_LooseChunk chunk;
      return m_chunks.TryGetValue(Key(chunkName, index), out chunk) ? chunk : null;
    }

    private T Get<T>(string key)
    {
      object value;
      if (!m_items.TryGetValue(key, out value) || !(value is T))
        throw new KeyNotFoundException("Item '" + key + "' of type " + typeof(T).Name + " is not in chunk " + Name);
      return (T)value;
    }

    private bool TryGet<T>(string key, ref T result)
    {
      object value;
      if (!m_items.TryGetValue(key, out value) || !(value is T)) return false;
      result = (T)value;
      return true;
    }

    public int GetInt32(string itemName) { return Get<int>(itemName); }
    public bool GetBoolean(string itemName) { return Get<bool>(itemName); }
    public string GetString(string itemName) { return Get<string>(itemName); }
    public bool TryGetInt32(string itemName, ref int value) { return TryGet(itemName, ref value); }
    public bool TryGetBoolean(string itemName, int itemIndex, ref bool value) { return TryGet(Key(itemName, itemIndex), ref value); }
    public bool TryGetDouble(string itemName, ref double value) { return TryGet(itemName, ref value); }
  }
}
