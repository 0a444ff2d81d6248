/*
 * Exposes COM-visible factories and wrappers for routine and variable monikers used by the
 * debugger. Each wrapper holds a db2vcxml object and forwards its properties to it. Along the way
 * it converts the routine type between the db2psmd enum used on the COM side and
 * db2vcxml.Moniker.RoutineType values. Parsing and building are handed to db2vcxml, except that
 * the Moniker field constructor first checks its arguments for null and maps the type.
 */
using System;
using System.Runtime.InteropServices;
using IBM.Data.Tools.Debugger.Client;
using IBM.Data.Tools.db2psmd;
using IBM.Data.Tools.db2vcxml;

namespace IBM.Data.Tools.db2vdbg
{
  /// <summary>
  /// Creates routines with the last two string arguments of the Routine constructor set to empty
  /// strings; nothing is checked here.
  /// </summary>
  [ClassInterface(ClassInterfaceType.None)]
  [ComVisible(true)]
  [Guid("FD5EFDF0-FA60-472D-AF8A-75CFC2F982C1")]
  [ProgId("IBM.db2vdbgc.RoutineFactory")]
  [AutomationProxy(true)]
  public class RoutineFactory : IRoutineFactory
  {
    public IRoutine CreateRoutine(string RID, string specific, string name, string schema, RoutineType type)
    {
      return new Routine(RID, specific, name, schema, type, "", "");
    }
  }

  [ClassInterface(ClassInterfaceType.None)]
  [ComVisible(true)]
  [Guid("DFA1E15D-1A19-460A-A629-B6AB9BCEF134")]
  [ProgId("IBM.db2vdbgc.MonikerFactory")]
  [AutomationProxy(true)]
  public class MonikerFactory : IMonikerFactory
  {
    /// <summary>
    /// Reorders the arguments for the Moniker constructor, which takes ConnectionString and
    /// ProviderName before SpecificSchema and Version. Since all of them are strings, a wrong order
    /// would silently store values in the wrong fields.
    /// </summary>
    public IMoniker2 CreateMoniker(RoutineType type, string Name, string Schema,
      string SpecificName, string SpecificSchema, string Version,
      string ConnectionString, string ProviderName)
    {
      return new Moniker(type, Name, Schema, SpecificName, ConnectionString, ProviderName, SpecificSchema, Version);
    }

    /// <summary>
    /// Only MonikerException from parsing is translated. Other exceptions, including the
    /// ArgumentNullException for a null string, reach the COM caller unchanged.
    /// </summary>
    public IMoniker2 CreateMonikerFromString(string monikerString)
    {
      try
      {
        return new Moniker(monikerString);
      }
      catch (db2vcxml.MonikerException me)
      {
        // Rethrows with a fixed HRESULT, so COM clients receive a failure code plus the parser
        // message instead of a .NET exception type.
        throw new COMException(me.Message, unchecked((int)0x80040201));
      }
    }
  }

  /// <summary>
  /// A COM wrapper around db2vcxml.Moniker. All state lives in m_moniker, which both constructors
  /// set, so every member relies on it being non-null.
  /// </summary>
  [ClassInterface(ClassInterfaceType.None)]
  [ComVisible(true)]
  [Guid("1C56CF2C-6B0F-44C5-A06A-42D202AC22E8")]
  [ProgId("IBM.db2vdbgc.Moniker")]
  [AutomationProxy(true)]
  public class Moniker : IMoniker2
  {
    private db2vcxml.Moniker m_moniker;

    public Moniker(RoutineType type, string Name, string Schema,
      string SpecificName, string ConnectionString,
      string ProviderName, string SpecificSchema,
      string Version)
    {
      // The first three checks throw ArgumentNullException with the key as the parameter name, and
      // the other four throw ArgumentException with the key as the message. For example, a null
      // Schema gives ERR_MON_Schema. The checks run in order, so only the first null argument is
      // reported, and empty strings pass.
      String prefix = "ERR_MON_";
      // check parameters
      if (null == Name)
        throw new ArgumentNullException(prefix + "Name");
      if (null == Schema)
        throw new ArgumentNullException(prefix + "Schema");
      if (null == SpecificName)
        throw new ArgumentNullException(prefix + "SpecificName");
      if (null == ConnectionString)
        throw new ArgumentException(prefix + "ConnectionString");
      if (null == ProviderName)
        throw new ArgumentException(prefix + "ProviderName");
      if (null == SpecificSchema)
        throw new ArgumentException(prefix + "SpecificSchema");
      if (null == Version)
        throw new ArgumentException(prefix + "Version");
      db2vcxml.Moniker.RoutineType new_type;
      // Translates the COM enum to the db2vcxml type. Any value outside the four cases, such as a
      // cast integer, throws ArgumentException with ERR_MON_ plus the value's ToString.
      switch (type)
      {
        case RoutineType.SP:
          new_type = db2vcxml.Moniker.SPType;
          break;
        case RoutineType.Trigger:
          new_type = db2vcxml.Moniker.TriggerType;
          break;
        case RoutineType.Statement:
          new_type = db2vcxml.Moniker.StatementType;
          break;
        case RoutineType.UDF:
          new_type = db2vcxml.Moniker.UDFType;
          break;
        default:
          throw new ArgumentException(prefix + type.ToString());
      }
      // create moniker
      m_moniker = new db2vcxml.Moniker(new_type, Name, Schema, SpecificName, ConnectionString, ProviderName, SpecificSchema, Version);
    } // end Moniker

    /// <summary>
    /// Parsing is left to db2vcxml.Moniker; its MonikerException on a malformed string is converted
    /// for COM callers only when the call comes through MonikerFactory.
    /// </summary>
    public Moniker(string monikerString)
    {
      String prefix = "ERR_MON_";
      if (null == monikerString)
        throw new ArgumentNullException(prefix + "monikerString");
      m_moniker = new db2vcxml.Moniker(monikerString);
    } // end Moniker

    /// <summary>
    /// This setter and the other property setters write straight through without the constructor's
    /// null checks, so a moniker can hold null fields after creation.
    /// </summary>
    public string ConnectionString
    {
      get
      {
        return m_moniker.ConnectionString;
      }
      set
      {
        m_moniker.ConnectionString = value;
      }
    }

    public string Name
    {
      get
      {
        return m_moniker.Name;
      }
      set
      {
        m_moniker.Name = value;
      }
    }

    public string ProviderName
    {
      get
      {
        return m_moniker.ProviderName;
      }
      set
      {
        m_moniker.ProviderName = value;
      }
    }

    /// <summary>
    /// Converts on each access; a db2vcxml type outside the four known values makes the getter
    /// throw.
    /// </summary>
    public db2psmd.RoutineType RoutineType
    {
      get
      {
        return db2vcxmlTypeTodb2psmdType(m_moniker.Type);
      }
      set
      {
        m_moniker.Type = db2psmdTypeTodb2vcxmlType(value);
      }
    }

    public string Schema
    {
      get
      {
        return m_moniker.Schema;
      }
      set
      {
        m_moniker.Schema = value;
      }
    }

    public string SpecificName
    {
      get
      {
        return m_moniker.SpecificName;
      }
      set
      {
        m_moniker.SpecificName = value;
      }
    }

    public override string ToString()
    {
      return m_moniker.ToString();
    }

    public string SpecificSchema
    {
      get
      {
        return m_moniker.SpecificSchema;
      }
      set
      {
        m_moniker.SpecificSchema = value;
      }
    }

    public string Version
    {
      get
      {
        return m_moniker.Version;
      }
      set
      {
        m_moniker.Version = value;
      }
    }

    /// <summary>
    /// Compares against the four db2vcxml type values in turn by equality; anything else throws
    /// ArgumentException keyed ERR_MON_ plus the value's ToString. The method is internal so that
    /// VariableMoniker reuses the same mapping.
    /// </summary>
    internal static RoutineType db2vcxmlTypeTodb2psmdType(db2vcxml.Moniker.RoutineType value)
    {
      String prefix = "ERR_MON_";
      RoutineType retVal;
      if (value == db2vcxml.Moniker.SPType)
      {
        retVal = RoutineType.SP;
      }
      else if (value == db2vcxml.Moniker.UDFType)
      {
        retVal = RoutineType.UDF;
      }
      else if (value == db2vcxml.Moniker.TriggerType)
      {
        retVal = RoutineType.Trigger;
      }
      else if (value == db2vcxml.Moniker.StatementType)
      {
        retVal = RoutineType.Statement;
      }
      else
      {
        throw new ArgumentException(prefix + value.ToString());
      }
      return retVal;
    }

    /// <summary>
    /// This is the inverse of the method above. Both must cover the same four types, or a value set
    /// through RoutineType could not be read back.
    /// </summary>
    internal static db2vcxml.Moniker.RoutineType db2psmdTypeTodb2vcxmlType(db2psmd.RoutineType value)
    {
      String prefix = "ERR_MON_";
      db2vcxml.Moniker.RoutineType retVal;
      switch (value)
      {
        case RoutineType.SP:
          retVal = db2vcxml.Moniker.SPType;
          break;
        case RoutineType.UDF:
          retVal = db2vcxml.Moniker.UDFType;
          break;
        case RoutineType.Trigger:
          retVal = db2vcxml.Moniker.TriggerType;
          break;
        case RoutineType.Statement:
          retVal = db2vcxml.Moniker.StatementType;
          break;
        default:
          throw new ArgumentException(prefix + value.ToString());
      }
      return retVal;
    }
  }

  /// <summary>
  /// Unlike MonikerFactory, CreateMonikerFromString here catches nothing, so whatever
  /// db2vcxml.VariableMoniker throws reaches COM callers untranslated.
  /// </summary>
  [ClassInterface(ClassInterfaceType.None)]
  [Guid("C05903BE-E6B7-4661-A51F-8F010E9D10D0")]
  [ComVisible(true)]
  [ProgId("IBM.db2vdbgc.VariableMonikerFactory")]
  [AutomationProxy(true)]
  public class VariableMonikerFactory : IVariableMonikerFactory
  {
    /// <summary>
    /// Passes SpecificSchema and Version ahead of ConnectionString to match the VariableMoniker
    /// constructor below, which reorders them again for db2vcxml.
    /// </summary>
    public IVariableMoniker2 CreateMoniker(RoutineType type, string Name, string Schema, string SpecificName, string SpecificSchema, string Version, string ConnectionString, string ProviderName, string VariableName)
    {
      return new VariableMoniker(type, Name, Schema, SpecificName, SpecificSchema, Version,
        ConnectionString, ProviderName, VariableName);
    }

    public IVariableMoniker2 CreateMonikerFromString(string monikerString)
    {
      return new VariableMoniker(monikerString);
    }
  }

  /// <summary>
  /// Wraps db2vcxml.VariableMoniker. The routine fields live on its inner Moniker, while
  /// VariableName belongs to the variable moniker itself.
  /// </summary>
  [ClassInterface(ClassInterfaceType.None)]
  [ComVisible(true)]
  [Guid("D284241C-AB37-42E5-BD32-5766AD67A383")]
  [ProgId("IBM.db2vdbgc.VariableMoniker")]
  [AutomationProxy(true)]
  public class VariableMoniker : IVariableMoniker2
  {
    private db2vcxml.VariableMoniker m_variableMoniker;

    public VariableMoniker(RoutineType type, string Name, string Schema,
      string SpecificName, string SpecificSchema, string Version,
      string ConnectionString, string ProviderName, string VariableName)
    {
      // No null checks happen here. The type is mapped first through Moniker's helper, so an
      // unknown type throws before db2vcxml gets the arguments. db2vcxml takes them in the order
      // connection string, provider, variable name, specific schema, version.
      m_variableMoniker = new db2vcxml.VariableMoniker(db2vdbg.Moniker.db2psmdTypeTodb2vcxmlType(type), Name, Schema, SpecificName, ConnectionString,
         ProviderName, VariableName, SpecificSchema, Version);
    }

    /// <summary>
    /// Checking of the string is left entirely to db2vcxml.VariableMoniker.
    /// </summary>
    public VariableMoniker(string monikerString)
    {
      m_variableMoniker = new db2vcxml.VariableMoniker(monikerString);
    }

    public string ConnectionString
    {
      get
      {
        return m_variableMoniker.Moniker.ConnectionString;
      }
      set
      {
        m_variableMoniker.Moniker.ConnectionString = value;
      }
    }

    public string Name
    {
      get
      {
        return m_variableMoniker.Moniker.Name;
      }
      set
      {
        m_variableMoniker.Moniker.Name = value;
      }
    }

    public string ProviderName
    {
      get
      {
        return m_variableMoniker.Moniker.ProviderName;
      }
      set
      {
        m_variableMoniker.Moniker.ProviderName = value;
      }
    }

    /// <summary>
    /// Uses Moniker's conversion helpers, so both wrappers accept and reject the same type values.
    /// </summary>
    public db2psmd.RoutineType RoutineType
    {
      get
      {
        return db2vdbg.Moniker.db2vcxmlTypeTodb2psmdType(m_variableMoniker.Moniker.Type);
      }
      set
      {
        m_variableMoniker.Moniker.Type = db2vdbg.Moniker.db2psmdTypeTodb2vcxmlType(value);
      }
    }
    public string Schema
    {
      get
      {
        return m_variableMoniker.Moniker.Schema;
      }
      set
      {
        m_variableMoniker.Moniker.Schema = value;
      }
    }
    public string SpecificName
    {
      get
      {
        return m_variableMoniker.Moniker.SpecificName;
      }
      set
      {
        m_variableMoniker.Moniker.SpecificName = value;
      }
    }
    public override string ToString()
    {
      return m_variableMoniker.ToString();
    }
    /// <summary>
    /// Unlike the other properties, VariableName is read from and written to the variable moniker
    /// itself rather than its inner routine moniker.
    /// </summary>
    public string VariableName
    {
      get
      {
        return m_variableMoniker.VariableName;
      }
      set
      {
        m_variableMoniker.VariableName = value;
      }
    }
    /// <summary>
    /// Read-only, and it returns the inner routine moniker's string form rather than an object. The
    /// inner moniker therefore changes only through the individual properties.
    /// </summary>
    public string Moniker
    { 
      get 
      {
        return m_variableMoniker.Moniker.ToString();
      }
    }
    public string SpecificSchema
    {
      get
      {
        return m_variableMoniker.Moniker.SpecificSchema;
      }
      set
      {
        m_variableMoniker.Moniker.SpecificSchema = value;
      }
    }

    public string Version
    {
      get
      {
        return m_variableMoniker.Moniker.Version;
      }
      set
      {
        m_variableMoniker.Moniker.Version = value;
      }
    }
  }

}
