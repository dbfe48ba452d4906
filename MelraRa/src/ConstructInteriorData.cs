/// <summary>
/// Empty class with no fields, constructors or methods.
/// </summary>
public class ConstructInteriorData
{
    
}
