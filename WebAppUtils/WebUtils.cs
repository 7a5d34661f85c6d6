/*
 * Static helpers that turn hour numbers into 12-hour strings, DateTimes into VistA-style strings,
 * and object lists into DataTables. The two public VistA formatters build on ConvertDate, with
 * ConvertTime appending the time part. The DataTable builder uses the public properties of T for
 * columns and reads each element into a row.
 */
using System;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Collections.Generic;
using System.Collections;

namespace WebAppUtils
{
   public static class WebUtils
   {      
      /// <summary>
      /// Hours 13-23 drop 12 (15 gives "3"), 1-11 pass through, and 0, 12 or any negative give
      /// "12".
      /// </summary>
      public static string convert24hourTo12(int hour)
      {
         string str = null;
         if (hour > 12)
         {
            str = Convert.ToString(hour - 12);
         }
         else if ((hour < 12) && (hour > 0))
         {
            str = Convert.ToString(hour);
         }
         else
         {
            str = "12";
         }

         return str;
      }

      public static string ConvertDateToVistAFormat(DateTime date)
      {
         return ConvertDate(date);
      }

      public static string ConvertDateAndTimeToVistAFormat(DateTime date)
      {
         String returnDate = ConvertDate(date);
         // The result is yyyyMMdd.HHmmss; 9:05:07 PM adds ".210507".
         returnDate += "." + ConvertTime(date);
         return returnDate;
      }

      private static string ConvertTime(DateTime time)
      {
         return time.ToString("HHmmss");
      }

      private static string ConvertDate(DateTime date)
      {
         //yyyyMMdd
         string[] d = date.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture).Split('/');
         // Invariant culture keeps '/' as the separator, so d holds month, day and year, reordered
         // below into yyyyMMdd.
         string vistaDate = "";
         vistaDate += d[2];
         vistaDate += d[0];
         vistaDate += d[1];
         return vistaDate;
      }

      public static System.Data.DataTable DataTableFromIList<T>(IList list)
      {
         DataTable dtReturn = new DataTable();

         // column names 
         PropertyInfo[] oProps = typeof(T).GetProperties();

         foreach (PropertyInfo pi in oProps)
         {
            DataColumn dc;
            // DataColumn rejects some property types, such as Nullable<T>; those columns fall back
            // to object.
            try
            {
               dc = new DataColumn(pi.Name, pi.PropertyType);
            }
            catch (Exception)
            {
               dc = new DataColumn(pi.Name, typeof(object));
            }
            dtReturn.Columns.Add(dc);
         }

         // Each element is cast to T, so an element of another type throws.
         foreach (T rec in list)
         {
            var oRow = dtReturn.NewRow();
            foreach (PropertyInfo pi in oProps)
            {
               try
               {
                  // A getter that throws leaves an empty string in that cell, not an exception.
                  oRow[pi.Name] = pi.GetValue(rec, null);
               }
               catch (Exception)
               {
                  oRow[pi.Name] = "";
               }
            }

            dtReturn.Rows.Add(oRow);
         }
         return dtReturn;
      }

      /// <summary>
      /// Returns one value per column name, in the given order; a name with no matching public
      /// property leaves prop null, and GetValue then throws.
      /// </summary>
      private static object[] getValues(IList<string> columns, object instance)
      {
         // Make an array to hold all the objects that should be returned.
         object[] values = new object[columns.Count];

         for (int index = 0; index < values.Length; index++)
         {
            // Look up the named property of the instance.
            PropertyInfo prop = instance.GetType().GetProperty(columns[index]);

            // Get the data stored as this property within the instance.
            object val = prop.GetValue(instance, null);

            // Store the value in the appropriate element of the collection so it can be returned.
            values[index] = val;
         }

         return values;
      }
   }

   
}
