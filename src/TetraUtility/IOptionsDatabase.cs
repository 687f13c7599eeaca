/*
 * Declares an options store read and written as strings by section and value name, with a database
 * path, Load with a force flag, Save, reads that take a default or a bool fallback, and a change
 * event.
 */
using System;
namespace Pritatro.Common.Communication.TetraUtility
{
    public interface IOptionsDatabase
    {
        #region Public Members
        event EventHandler<OptionValueEventArgs> OptionValueChanged;
        #endregion

        #region Public Properties
        string DatabasePath { get; set; }
        #endregion

        #region Public Methods
        void Load(bool force_load);

        string GetValue(string section_name, string value_name);

        string GetValue(string section_name, string value_name, object defaultValue);

        void SetValue(string section_name, string value_name, object value);

        void Save();

        bool GetValue2Bool(string section_name, string value_name, bool fallbackValue);
        #endregion
    }
}
