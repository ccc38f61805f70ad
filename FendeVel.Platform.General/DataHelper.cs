/*
 * Reflection helpers for ordering arbitrary objects, finding an implemented interface by name, and
 * coercing a value into a target type. Compare first calls ReferenceCompare, which settles nulls,
 * identical references and differing types; only distinct objects of the same type reach the
 * reflective CompareTo search, with ToString text as the fallback. VerifyValue starts from the
 * target type's default instance and replaces it only when parsing or conversion succeeds.
 */
using System;
using System.Diagnostics;
using System.Reflection;
namespace FendeVel.Platform.General
{
  public static class DataHelper
  {

    const string IComparableName = "System.IComparable";
    const string CompareTo = "CompareTo";

    /// <summary>
    /// Compares if two objects virtually the same.
    /// </summary>
    /// <param name="obj1"></param>
    /// <param name="obj2"></param>
    /// <param name="compare">
    /// returns 0 if the same
    /// 
    /// or -1 or 1
    ///</param>
    /// <returns></returns>
    public static bool ReferenceCompare(object obj1, object obj2, out int compare)
    {
      compare = 0;


      // Null sorts before non-null: a null obj1 against a non-null obj2 gives -1, and two nulls
      // give 0.
      if (obj1 != null && obj2 != null)
      {
        if (object.ReferenceEquals(obj1, obj2))
        {
          return true;
        }

        if (obj1.GetType() != obj2.GetType())
        {
          // Different types are ordered by full type name, so the sign may be any value
          // String.Compare returns, not just -1 or 1.
          compare = String.Compare(obj1.GetType().FullName, obj2.GetType().FullName);
          return true;
        }
        // False tells the caller the values themselves still have to be compared.
        return false;
      }
      compare = (null == obj1) ? (null == obj2) ? 0 : -1 : 1;
      return true;
    }
    /// <summary>
    /// Same outcome as the object overload, with the identity test written the other way round.
    /// </summary>
    public static bool ReferenceCompare<T>(T t1, T t2, out int compare)
    {
      compare = 0;

      if ((null != t1) && (null != t2))
      {
        if (!object.ReferenceEquals(t1, t2))
        {
          if (t1.GetType() != t2.GetType())
          {
            compare = String.Compare(t1.GetType().FullName, t2.GetType().FullName);
            return true;
          }
          return false;
        }
        return true;
      }
      compare = (null == t1) ? (null == t2) ? 0 : -1 : 1;
      return true;
    }

    public static int Compare(object obj1, object obj2)
    {
      int compare;
      if (ReferenceCompare(obj1, obj2, out compare))
      {
        return compare;
      }
      Type type1 = obj1.GetType();

      bool bCompared = false;

      try
      {
        // is there an obj1.CompareTo(obj1.GetType()) ?
        MethodInfo func = null;
        // Walks argType from type1 up its base types, but always searches type1; a type whose only
        // match is CompareTo(object) is found once the walk reaches System.Object.
        for (Type argType = type1; (!bCompared) && argType != null; argType = argType.BaseType)
        {
          func = type1.GetMethod(CompareTo, new Type[] { argType });
          if (func != null)
          {
            compare = (int)func.Invoke(obj1, new object[] { obj2 });
            bCompared = true;
          }
        }
      }
      catch (Exception err)
      {
        // A throwing CompareTo is only traced; bCompared stays false, so the text comparison below
        // decides.
        Trace.WriteLine(err.Message);
      }

      if (!bCompared)
      {
        // Culture-sensitive comparison of the two ToString results.
        compare = String.Compare(obj1.ToString(), obj2.ToString());
      }

      return compare;
    }

    static public Type ImplementsInterface(object obj, string interfaceName)
    {
      return ImplementsInterface(obj, interfaceName, null);
    }
    static public Type ImplementsInterface(object obj, string interfaceName, string genericParam)
    {
      Type[] types = obj.GetType().GetInterfaces();
      int nameLength = interfaceName.Length;
      foreach (Type interfaceType in types)
      {
        // Matches by prefix of FullName, so a name without generic arguments finds a constructed
        // generic interface; the first match in GetInterfaces order wins.
        if (interfaceType.FullName.Length >= nameLength && String.Compare(interfaceType.FullName.Substring(0, nameLength), interfaceName) == 0)
        {
          // genericParam is a plain substring test against the full name, which includes the
          // generic argument names.
          if (string.IsNullOrEmpty(genericParam) || interfaceType.FullName.Contains(genericParam))
          {
            return interfaceType;
          }
        }
      }
      return null;
    }



    static public object VerifyValue(Type dataType, object obj)
    {
      // Stays an empty string only when CreateInstance fails, as it does for string, which has no
      // parameterless constructor.
      object verified = string.Empty;
      try
      {
        verified = Activator.CreateInstance(dataType);
      }
      catch (Exception)
      {
      }
      if (obj == null)
      {
        // A null input becomes the default instance, so for int it is read as "0".
        obj = verified;
      }
      string strValue = obj.ToString();
      if (dataType == typeof(bool))
      {
        bool tempBool = false;
        if (bool.TryParse(strValue, out tempBool))
        {
          verified = tempBool;
        }
      }
      else if (dataType == typeof(string))
      {
        verified = strValue;
      }
      else if (dataType == typeof(double))
      {
        double tempDouble = 0;
        if (double.TryParse(strValue, out tempDouble))
        {
          verified = tempDouble;
        }
      }
      else if (dataType == typeof(int))
      {
        int tempInt = 0;

        // A failed parse keeps the default: VerifyValue(typeof(int), "abc") returns 0.
        if (int.TryParse(strValue, out tempInt))
        {
          verified = tempInt;
        }
      }
      else if (dataType == typeof(DateTime))
      {
        // Validate date
        DateTime minDate = new DateTime(1900, 1, 1);
        DateTime maxDate = new DateTime(3001, 1, 1);
        DateTime tempDate = DateTime.MinValue;

        if (DateTime.TryParse(strValue, out tempDate))
        {
          verified = tempDate;
        }

        // An unparseable text leaves DateTime.MinValue here, which the range test then turns into
        // 1 January 1900.
        tempDate = (DateTime)verified;

        // Dates outside 1900-01-01 to 3001-01-01 are clamped to the lower bound, never the upper.
        if (tempDate < minDate || tempDate > maxDate)
        {
          tempDate = minDate;
        }

        verified = tempDate;

      }
      else if (obj.GetType() == dataType)
      {
        // Other types pass through unchanged when the runtime type already matches.
        verified = obj;
      }
      else
      {
        // Enum type
        try
        {
          // Enum.Parse accepts a member name such as "TABLE" or a numeric string; for non-enum
          // types it throws and the default instance is returned.
          verified = Enum.Parse(dataType, strValue);
        }
        catch (Exception)
        {
        }
      }

      return verified;
    }


  }
}
