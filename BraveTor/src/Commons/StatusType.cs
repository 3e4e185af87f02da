namespace BraveTor.Commons
{
    /// <summary>
    /// Control state of a sensor as ControlStatusToColorConverter compares it: 0 is no control
    /// pending (ds_sensor.control_status default), 1 a control requested.
    /// </summary>
    public enum StatusType
    {
        STATUS_OFF = 0,
        STATUS_ON = 1,
        STATUS_EMERGNECY = 2,
    }
}
