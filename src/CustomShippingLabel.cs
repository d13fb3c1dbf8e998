/*
 * Serializable pair of a numeric procedure ID and a description for a custom shipping label.
 */
using System;

namespace com.lordevan.Rows
{
[Serializable()]
public class CustomShippingLabel
{
    public int ProcedureID { get; set; }

    public string Description { get; set; }

    public CustomShippingLabel()
    { }

    public CustomShippingLabel(int id, string desc)
    {
        ProcedureID = id;
        Description = desc;
    }
}
}
