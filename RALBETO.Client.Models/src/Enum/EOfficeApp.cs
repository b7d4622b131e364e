namespace RALBETO.Client.Models.Enum
{
    /// <summary>
    /// Office application of a question or a PIA. The callers name one application in several
    /// ways (base name, 2007/2003 name, VTool assembly name, GAC name); those names share a value.
    /// Names that one switch lists side by side keep distinct values.
    /// </summary>
    public enum EOfficeApp
    {
        None = 0,

        Word = 1,
        Word2007 = Word,
        WordPpr = Word,

        Workbook = 2,
        Word2003 = Workbook,
        WordWkb = Workbook,

        Excel = 3,
        Excel2007 = Excel,
        ExcelBk = Excel,

        Spreadsheet = 4,
        Excel2003 = Spreadsheet,
        ExcelSht = Spreadsheet,

        PowerPoint = 5,
        Power = PowerPoint,
        PowerPoint2007 = PowerPoint,
        PowerPointPr = PowerPoint,

        Access = 6,
        Access2007 = Access,
        AccessDb = Access,

        Outlook = 7,
        Outlook2007 = Outlook,
        OutlookMsg = Outlook,

        Dao = 8,
        AccessDao = Dao,

        AdoDb = 9,
        Core = 10,
        WordExpert = 11,
        ExcelExpert = 12,
        Word2013 = 13,
        Excel2013 = 14,
        WordA = 15,
        ExcelSupported = 16
    }
}
