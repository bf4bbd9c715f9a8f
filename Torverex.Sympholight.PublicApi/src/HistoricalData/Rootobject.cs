/*
 * Nested property classes declaring the history query's response shape: results hold series, each
 * with a name, columns and value rows.
 */
namespace Torverex.Sympholight.PublicApi.HistoricalData;


public class Rootobject
{
    public Result[] results { get; set; }
}

public class Result
{
    public int statement_id { get; set; }
    public Series[] series { get; set; }
}

public class Series
{
    public string name { get; set; }
    public string[] columns { get; set; }
    public object[][] values { get; set; }
}
