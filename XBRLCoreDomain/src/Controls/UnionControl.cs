/*
 * A JSON-serializable record holding one union control's settings: an id, a merge type, a role
 * name, a set of column ids and an optional open row id.
 */
using System.Text.Json.Serialization;
namespace XBRLCoreDomain.Controls;

public record UnionControl
{
    public UnionControl(){}

    public UnionControl(string reestrRoleName)
    {
        ReestrRoleName = reestrRoleName;
    }
        
    /// <summary>
    /// Each new instance gets a fresh GUID string, which a deserialized or assigned id replaces.
    /// </summary>
    private string _id = Guid.NewGuid().ToString();
    public string Id 
    {
        get => _id;
        set => _id = value;
    }

    private MergeType _mergeType;

    /// <summary>
    /// Written to JSON as the enum name, such as "Row", rather than a number.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public MergeType MergeType
    {
        get => _mergeType;
        set => _mergeType = value;
    }

    private string _reestrRoleName;
    public string? ReestrRoleName
    {
        get => _reestrRoleName;
        set => _reestrRoleName = value;
    }
    
    private HashSet<string> _reestrColumnIds = new();

    public HashSet<string> ReestrColumnIds
    {
        get => _reestrColumnIds;
        set => _reestrColumnIds = value;
    }
    
    private string _reestrOpenRowId;
    public string? ReestrOpenRowId 
    {
        get => _reestrOpenRowId;
        set => _reestrOpenRowId = value;
    } 
}
