/*
 * Holds an algorithm's name and version string as a mutable pair. The constructor sets both, and
 * the properties read or replace them with no checks.
 */
using System;
using System.Security.Cryptography;

namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
   public class CAlgorithmVersionInfo
   {
      private string m_strName;
      public string Name
      {
         get { return m_strName; }
         set { m_strName = value; }
      }

      private string m_strVersion;
      public string Version
      {
         get { return m_strVersion; }
         set { m_strVersion = value; }
      }

      public CAlgorithmVersionInfo(string Name, string version)
      {
         m_strName = Name;
         m_strVersion = version;
      }
   }
}
