/*
 * Loads a software file by path, returning null when the file does not exist, and lists language
 * pack names from the configured flash pack names table.
 */
using System;
using System.Collections.Generic;
using Pritatro.Common.Communication.CommonUtil;
using System.IO;

namespace Pritatro.Common.Communication.TetraUtility
{
    public static class FPTools
    {
        #region Public Methods
        /// <summary>
        /// 装载软件包
        /// </summary>
        /// <param name="fpPath">路径</param>
        /// <returns>装载好的软件包</returns>
        public static Z19File LoadSoftwareFile(string fpPath)
        {
            Z19File z19File = null;

            if (File.Exists(fpPath))
            {
                z19File = new Z19File(fpPath);
            }

            return z19File;
        }

        /// <summary>
        /// 获取所有语言包名
        /// </summary>
        public static string[] AllLanguages
        {
            get
            {
                List<string> arrLanguages = new List<string>();
                foreach (FlashPackNamesRecord rec in CommConfigManager.Instance.FlashPackNamesTable.RecordsList)
                {
                    // This ordinal, case-sensitive check accepts any pack ID that contains "L"
                    // anywhere. The collected names are then sorted with the default string
                    // comparer.
                    if (!rec.PackID.Contains("L"))
                    {
                        continue;
                    }

                    arrLanguages.Add(rec.PackName);
                }

                arrLanguages.Sort();
                return arrLanguages.ToArray();
            }
        }

        #endregion
    }
}
