namespace SylaRia
{
    /// <summary>
    /// Параметр настройки из sylaria.ini
    /// </summary>
    internal struct Parameter
    {
        internal string sName;
        internal string sValue;
    }
}
