/*
 * Dictionary from string keys to values of any type.
 */
using System.Collections.Generic;

public class ValuesMap : Dictionary<string, object>
{
}
