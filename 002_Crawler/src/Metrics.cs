using System;
using System.ComponentModel;

/// <summary>
/// Serializable base for metric snapshots; ConnectorMetrics adds occupied and vacant slot counts
/// whose Category, ReadOnly and Description attributes group, lock and describe them in a property
/// grid while code can still set them.
/// </summary>
[Serializable]
public class Metrics
{
    public Metrics()
    {}
}

[Serializable]
public class ConnectorMetrics : Metrics
{
    private int occupiedSlots;
    private int vacantSlots;

    [Category("Slots and items")]
    [ReadOnly(true)]
    [Description("The number of occupied slots in the connector.")]
    public int OccupiedSlots
    {
        get
        {
            return occupiedSlots;
        }
        set
        {
            occupiedSlots = value;
        }
    }

    [Description("The number of vacant slots in the connector.")]
    [ReadOnly(true)]
    [Category("Slots and items")]
    public int VacantSlots
    {
        get
        {
            return vacantSlots;
        }
        set
        {
            vacantSlots = value;
        }
    }
}
