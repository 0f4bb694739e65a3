/*
 * Turns Excel workbooks into arrays of typed config objects, keyed by sheet name. Sheets are
 * mapped to classes with AddSheetType before loading. For each mapped sheet, the header cells are
 * matched to the class's field names, and every later row becomes a new instance filled column by
 * column. Fields that point at other configs are not filled while reading: each row queues a
 * closure that AutoUpdateLinks resolves later by a key field, and UpdateLinks then calls any
 * OnLinksUpdate method on the stored configs. Lookups find configs by scanning every stored sheet
 * whose first element is of the requested type or a subclass.
 */
using System.Collections.Generic;

using System;
using System.Reflection;

using System.IO;

using UnityEngine;
using Excel;

namespace ZenriRo
{
  public class XLSConfigsContainer
  {
    /// <summary>
    /// Maps sheet names to config classes. Sheets whose names are absent here are read but never
    /// stored.
    /// </summary>
    protected Dictionary<string, Type> _sheetToTypeAssociation = new Dictionary<string, Type>();

    protected ExcelBinaryReader _excelReader;

    protected string _currentSheetName;
    protected Type _currentSheetType;

    /// <summary>
    /// Finished sheets keyed by sheet name. A later non-empty sheet with the same name replaces the
    /// earlier array.
    /// </summary>
    protected Dictionary<string, object[]> _configs = new Dictionary<string, object[]>();
    protected List<object> _currentSheetConfigs = new List<object>();

    /// <summary>
    /// One setter per mapped field of the current sheet, rebuilt from the header in StartNewSheet.
    /// Each setter reads its column from the reader's current row.
    /// </summary>
    protected List<Action<object>> _columnsDataActions = new List<Action<object>>();
    /// <summary>
    /// Deferred reference resolvers queued while rows are read. They accumulate across loaded files
    /// until Clear.
    /// </summary>
    protected List<Action<string>> _autoLinksActions = new List<Action<string>>();

    public XLSConfigsContainer()
    {
    }

    public object[] this[string index]
    {
      get
      {
        // An unknown sheet name yields null rather than an exception.
        if (!_configs.ContainsKey(index))
          return null;

        return _configs[index];
      }
    }

    public virtual void AddSheetType(string sheetName, Type sheetType)
    {
      // Must be called before the workbook is loaded; registering a name again replaces its type.
      _sheetToTypeAssociation[sheetName] = sheetType;
    }

    public virtual bool AddXLSFile(string filePath)
    {
      if (!File.Exists(filePath))
        return false;
      // The stream is disposed once parsing returns, so all cell values needed are read before
      // leaving.
      using (FileStream fileStream = File.Open(filePath, FileMode.Open, FileAccess.Read))
      {
        return AddXLSConfig(fileStream);
      }
    }

    public bool AddXLSAsset(string assetPath)
    {
      // The path is a Resources path, and the workbook bytes come from the asset's raw data.
      TextAsset txtAsset = Resources.Load(assetPath) as TextAsset;
      if (txtAsset == null)
      {
        Debug.LogError(string.Format("AddXLSAsset TextAsset[{0}] not found", assetPath));
        return false;
      }

      MemoryStream memoryStream = new MemoryStream(txtAsset.bytes);

      return AddXLSConfig(memoryStream);
    }

    protected virtual bool AddXLSConfig(Stream xlsStream)
    {
      if (xlsStream == null)
      {
        return false;
      }

      bool result = true;

      // create a reader for the .xls file
      _excelReader = new ExcelBinaryReader();

      _excelReader.Initialize(xlsStream);

      // A failed initialisation is logged and makes the result false, but the sheet loop below
      // still runs.
      if (!string.IsNullOrEmpty(_excelReader.ExceptionMessage))
      {
        Debug.LogError("AddXlsConfig exception " + _excelReader.ExceptionMessage);
        result = false;
      }

      // SHEET PARSING
      do
      {

        // ROWS PARSING
        while (_excelReader.Read())
        {
          // Depth 1 is handled as the header row of a new sheet, so the column lookup happens
          // before any data rows.
          if (_excelReader.Depth == 1)
          {
            // ---create new sheet---
            StartNewSheet();
          }
          else
          {
            string cell = _excelReader.GetString(0);
            // Rows whose first cell begins with '~' are skipped. Rows with an empty first cell are
            // still loaded.
            if (string.IsNullOrEmpty(cell) || cell[0] != '~')
            {
              // For unmapped sheets CreateNextConfig returns null. The null is collected but never
              // stored, because the sheet has no current name.
              _currentSheetConfigs.Add(CreateNextConfig());
            }
          }
        }

        // After Read returns false, the row the reader still reports is converted too if it is
        // past the header, under the same '~' rule.
        if (_excelReader.Depth > 1)
        {
          string cell = _excelReader.GetString(0);
          if (string.IsNullOrEmpty(cell) || cell[0] != '~')
          {
            _currentSheetConfigs.Add(CreateNextConfig());
          }
        }

        // Stores this sheet before NextResult moves on. An empty sheet leaves any earlier array
        // with that name in place.
        ApplyCurrentSheetToConfig();
      }
      while (_excelReader.NextResult());

      if (!string.IsNullOrEmpty(_excelReader.ExceptionMessage))
      {
        Debug.LogError("AddXlsConfig exception " + _excelReader.ExceptionMessage);
        result = false;
      }

      // Stores the final sheet again and closes the reader. After this, only lookups and queued
      // link actions remain, and both work on stored configs.
      StopLoading();

      return result;
    }

    #region GetConfig alternative
    public virtual T GetConfig<T>(string id) where T : class
    {
      return GetConfig<T>("id", id);
    }

    /// <summary>
    /// The key must be a public string field, since GetField with only a name finds public members.
    /// The first config whose key equals id is returned, searching sheets in dictionary order.
    /// </summary>
    public virtual T GetConfig<T>(string keyName, string id) where T : class
    {
      if (_configs == null || _configs.Count <= 0)
      {
        return null;
      }

      FieldInfo idField = typeof(T).GetField(keyName);

      if (idField == null)
      {
        Debug.LogError(string.Format("GetConfig<{0}>(...) - Type do not contain field [{1}]", typeof(T).Name, keyName));
        return null;
      }
      if (idField.FieldType != typeof(string))
      {
        Debug.LogError(string.Format("GetConfig<{0}>(...) - Type field [{1}] is not of type <string> - [{2}]", typeof(T).Name, keyName, idField.FieldType.Name));
        return null;
      }

      Type configsType = typeof(T);
      foreach (KeyValuePair<string, object[]> configSheet in _configs)
      {
        if (configSheet.Value.Length <= 0)
          continue;

        Type t = configSheet.Value[0].GetType();
        // A sheet's type is judged from its first element alone.
        if (t == configsType || t.IsSubclassOf(configsType))
        {
          foreach (object config in configSheet.Value)
          {
            string confID = idField.GetValue(config) as string;
            if (confID != null && confID.Equals(id))
            {
              return config as T;
            }
          }
        }
      }
      return null;
    }

    public virtual T[] GetAllConfigs<T>() where T : class
    {
      if (_configs == null || _configs.Count <= 0)
      {
        // Returns null when nothing is loaded, but an empty array when no sheet holds the type.
        return null;
      }

      List<T> allCongigs = new List<T>();

      Type configsType = typeof(T);
      foreach (KeyValuePair<string, object[]> configSheet in _configs)
      {
        if (configSheet.Value.Length <= 0)
          continue;

        Type t = configSheet.Value[0].GetType();
        if (t == configsType || t.IsSubclassOf(configsType))
        {
          foreach (object config in configSheet.Value)
          {
            allCongigs.Add(config as T);
          }
        }
      }
      return allCongigs.ToArray();
    }

    public virtual int GetAllConfigsCount<T>() where T : class
    {
      if (_configs == null || _configs.Count <= 0)
      {
        return 0;
      }

      int count = 0;

      Type configsType = typeof(T);
      foreach (KeyValuePair<string, object[]> configSheet in _configs)
      {
        if (configSheet.Value.Length <= 0)
          continue;

        Type t = configSheet.Value[0].GetType();
        if (t == configsType || t.IsSubclassOf(configsType))
        {
          // Counts whole sheets, so two sheets of the same type add up.
          count += configSheet.Value.Length;
        }
      }
      return count;
    }

    public virtual T[] GetConfigs<T>(string keyName, string idsLine) where T : class
    {
      if (_configs == null || _configs.Count <= 0)
      {
        return null;
      }

      FieldInfo idField = typeof(T).GetField(keyName);

      if (idField == null)
      {
        Debug.LogError(string.Format("GetConfigs<{0}>(...) - Type do not contain field [{1}]", typeof(T).Name, keyName));
        return null;
      }
      if (idField.FieldType != typeof(string))
      {
        Debug.LogError(string.Format("GetConfigs<{0}>(...) - Type field [{1}] is not of type <string> - [{2}]", typeof(T).Name, keyName, idField.FieldType.Name));
        return null;
      }

      // Ids are separated by ';'. For example, "a;b;;c" gives four entries, and the result keeps
      // that order and length, with null wherever an id is not found.
      string[] idList = idsLine.Split(';');
      if (idList == null || idList.Length <= 0)
      {
        Debug.LogError(string.Format("GetConfigs ids list line wrong or empty [{0}]", idsLine));
        return null;
      }


      List<T> configs = new List<T>();

      Type configsType = typeof(T);
      foreach (string id in idList)
      {
        bool foundConfig = false;
        foreach (KeyValuePair<string, object[]> configSheet in _configs)
        {
          if (configSheet.Value.Length <= 0)
            continue;

          Type t = configSheet.Value[0].GetType();
          if (t == configsType || t.IsSubclassOf(configsType))
          {
            foreach (object config in configSheet.Value)
            {
              string confID = idField.GetValue(config) as string;
              // Uses plain string equality, so a null key never matches a non-null id.
              if (confID == id)
              {
                foundConfig = true;
                configs.Add(config as T);
                break;
              }
            }
          }
        }
        if (!foundConfig)
        {
          configs.Add(null);
          Debug.LogWarning(string.Format("GetConfigs [{0}].id<key={1}> [{2}] not found", typeof(T).Name, keyName, id));
        }
      }
      return configs.ToArray();
    }
    #endregion


    #region GetConfig
    public virtual object GetConfig(Type configType, string keyName, string id)
    {
      if (_configs == null || _configs.Count <= 0)
      {
        return null;
      }

      FieldInfo idField = configType.GetField(keyName);

      if (idField == null)
      {
        Debug.LogError(string.Format("GetConfig<{0}>(...) - Type do not contain field [{1}]", configType.Name, keyName));
        return null;
      }
      if (idField.FieldType != typeof(string))
      {
        Debug.LogError(string.Format("GetConfig<{0}>(...) - Type field [{1}] is not of type <string> - [{2}]", configType.Name, keyName, idField.FieldType.Name));
        return null;
      }

      foreach (KeyValuePair<string, object[]> configSheet in _configs)
      {
        if (configSheet.Value.Length <= 0)
          continue;

        Type t = configSheet.Value[0].GetType();
        if (t == configType || t.IsSubclassOf(configType))
        {
          foreach (object config in configSheet.Value)
          {
            string confId = idField.GetValue(config) as string;
            if (confId != null && confId.Equals(id))
            {
              return config;
            }
          }
        }
      }
      return null;
    }

    public virtual object[] GetConfigs(Type configType, string keyName, string idsLine)
    {
      // Unlike the generic form, an empty key name or id line returns null at once.
      if (_configs == null || _configs.Count <= 0 || string.IsNullOrEmpty(keyName) || string.IsNullOrEmpty(idsLine))
      {
        return null;
      }

      FieldInfo idField = configType.GetField(keyName);

      if (idField == null)
      {
        Debug.LogError(string.Format("GetConfigs<{0}>(...) - Type do not contain field [{1}]", configType.Name, keyName));
        return null;
      }
      if (idField.FieldType != typeof(string))
      {
        Debug.LogError(string.Format("GetConfigs<{0}>(...) - Type field [{1}] is not of type <string> - [{2}]", configType.Name, keyName, idField.FieldType.Name));
        return null;
      }

      string[] idList = idsLine.Split(';');
      if (idList == null || idList.Length <= 0)
      {
        Debug.LogError(string.Format("GetConfigs ids list line wrong or empty [{0}]", idsLine));
        return null;
      }


      List<object> configs = new List<object>();

      foreach (string id in idList)
      {
        bool foundConfig = false;
        foreach (KeyValuePair<string, object[]> configSheet in _configs)
        {
          if (configSheet.Value.Length <= 0)
            continue;

          Type t = configSheet.Value[0].GetType();
          if (t == configType || t.IsSubclassOf(configType))
          {
            foreach (object config in configSheet.Value)
            {
              string confId = idField.GetValue(config) as string;
              if (confId == id)
              {
                foundConfig = true;
                configs.Add(config);
                break;
              }
            }
          }
        }
        if (!foundConfig)
        {
          configs.Add(null);
          Debug.LogWarning(string.Format("GetConfigs [{0}].id<key={1}> [{2}] not found", configType.Name, keyName, id));
        }
      }

      // Built as an array of configType so link actions can assign it directly to a typed array
      // field. The cast to object[] holds for reference-type configs.
      Array arr = Array.CreateInstance(configType, configs.Count);
      for (int i = 0; i < arr.Length; i++)
      {
        arr.SetValue(configs[i], i);
      }
      return (object[])arr;
    }
    #endregion

    /// <summary>
    /// Drops all loaded sheets and any queued link actions; sheet-type registrations are kept.
    /// </summary>
    public virtual void Clear()
    {
      _configs.Clear();

      _excelReader = null;
      _currentSheetName = null;
      _currentSheetType = null;

      _currentSheetConfigs = new List<object>();
      _columnsDataActions = new List<Action<object>>();
      _autoLinksActions = new List<Action<string>>();
    }

    /// Call < AFTER > AddXLSConfig
    public virtual void AutoUpdateLinks(string keyName)
    {
      // Each queued action looks up its target by the given key field, such as "id", across all
      // sheets loaded so far. Actions are not removed, so calling this again reassigns the same
      // fields.
      foreach (Action<string> act in _autoLinksActions)
      {
        act(keyName);
      }
    }

    public virtual void UpdateLinks()
    {
      if (_configs.Count <= 0)
        return;

      foreach (KeyValuePair<string, object[]> configSheet in _configs)
      {
        if (configSheet.Value.Length <= 0)
          continue;

        Type t = configSheet.Value[0].GetType();
        // Looked up by name on the first element's type, then invoked on every config of that
        // sheet with this container as its only argument.
        MethodInfo mth = t.GetMethod("OnLinksUpdate");
        if (mth != null)
        {
          foreach (object config in configSheet.Value)
          {
            mth.Invoke(config, new object[] { this });
          }
        }
      }
    }

    #region Internal jobs
    protected virtual void StopLoading()
    {
      ApplyCurrentSheetToConfig();
      if (_excelReader != null)
        _excelReader.Close();
      _excelReader = null;
      _currentSheetType = null;
    }

    protected void ApplyCurrentSheetToConfig()
    {
      if (!string.IsNullOrEmpty(_currentSheetName) && _currentSheetConfigs.Count > 0)
      {
        // ToArray copies the list, so clearing _currentSheetConfigs for the next sheet leaves the
        // stored array intact.
        _configs[_currentSheetName] = _currentSheetConfigs.ToArray();
      }
    }

    protected virtual bool StartNewSheet()
    {
      string sheetName = _excelReader.Name;
      // Reset before the mapping check so that rows of an unmapped sheet create no objects.
      _currentSheetType = null;

      ApplyCurrentSheetToConfig();

      _currentSheetName = null;

      _currentSheetConfigs.Clear();
      if (!_sheetToTypeAssociation.ContainsKey(sheetName))
      {
        return false;
      }

      _currentSheetName = sheetName;
      _currentSheetType = _sheetToTypeAssociation[sheetName];

      _columnsDataActions.Clear();
      // Public and non-public instance fields are all mapped. A field without a matching header
      // cell only logs a warning and keeps its default value.
      FieldInfo[] fields = _currentSheetType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
      foreach (FieldInfo field in fields)
      {
        int idx = GetColumnIdx(field.Name);
        if (idx >= 0)
          _columnsDataActions.Add(CreateFieldDataAction(field, idx));
        else
          Debug.LogWarning(string.Format("Sheet [{0}<{1}>] do not contain column for field [{2}<{3}>]", sheetName, _currentSheetType.Name, field.Name, field.FieldType.Name));
      }

      return true;
    }

    protected virtual int GetColumnIdx(string name)
    {
      // Reads the header row that is current when StartNewSheet runs. The first cell equal to the
      // field name wins, and -1 means no match.
      for (int i = 0; i < _excelReader.FieldCount; i++)
      {
        if (_excelReader.GetString(i) == name)
          return i;
      }
      return -1;
    }

    protected virtual Action<object> CreateFieldDataAction(FieldInfo field, int columnIdx)
    {
      Type fieldType = field.FieldType;
      // String arrays split their cell on ';'. Other arrays and unlisted types become deferred
      // links, while string, int, float, bool and enum cells are set directly.
      if (fieldType.IsArray)
      {
        Type elementType = fieldType.GetElementType();
        if (elementType == typeof(string))
          return (obj) =>
          {
            // The reader's row is read when the setter is called, so these setters work only
            // inside the row loop. A null cell leaves the field unchanged.
            string line = _excelReader.GetString(columnIdx);
            if (line != null)
              field.SetValue(obj, line.Split(';'));
          };

        return (obj) =>
        {
          // The cell text is captured now, while its row is current; the lookup by key runs later
          // in AutoUpdateLinks.
          string idsLine = _excelReader.GetString(columnIdx);
          _autoLinksActions.Add((key) =>
          {
            field.SetValue(obj, GetConfigs(elementType, key, idsLine));
          });
        };

      }
      else if (fieldType == typeof(string))
      {
        return (obj) => { field.SetValue(obj, _excelReader.GetString(columnIdx));};
      }
      else if (fieldType == typeof(int))
      {
        // The cell is read as a float and truncated toward zero, so 2.9 becomes 2 and -2.9 becomes
        // -2.
        return (obj) => { field.SetValue(obj, (int)_excelReader.GetFloat(columnIdx));};
      }
      else if (fieldType == typeof(float))
      {
        return (obj) => { field.SetValue(obj, _excelReader.GetFloat(columnIdx));};
      }
      else if (fieldType == typeof(bool))
      {
        return (obj) => { field.SetValue(obj, _excelReader.GetBoolean(columnIdx));};
      }
      else if (fieldType.IsEnum)
      {
        return (obj) =>
        {
          string eStr = _excelReader.GetString(columnIdx);
          if (!string.IsNullOrEmpty(eStr))
          {
            // Parsed by member name; text that names no member of the enum makes Enum.Parse throw.
            field.SetValue(obj, Enum.Parse(fieldType, eStr));
          }
        };
      }
      else
      {
        return (obj) =>
        {
          string id = _excelReader.GetString(columnIdx);
          _autoLinksActions.Add((key) =>
          {
            field.SetValue(obj, GetConfig(fieldType, key, id));
          });
        };
      }
    }

    protected object CreateNextConfig()
    {
      if (_currentSheetType != null)
      {
        // Requires a parameterless constructor. The setters then run on the new object in the
        // order the fields were mapped.
        object config = Activator.CreateInstance(_currentSheetType);

        foreach (Action<object> action in _columnsDataActions)
        {
          action(config);
        }
        return config;
      }
      return null;
    }
    #endregion

  }
}
