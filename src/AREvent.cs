/// <summary>
/// Values are distinct AR experiences; the order sets their integer values.
/// </summary>
public enum AREvent
{
    AR_QUAVILOR,
    AR_GALAXY,
    AR_WIFI,
    AR_UNVEIL,

    AR_S9
}
