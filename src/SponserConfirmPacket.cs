/*
 * Carries a sponsor news answer: chosen sponsor indexes, in order.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class SponserConfirmPacket : TFMPacket
{
    public int NewsID;
    public List<int> Selected;
}
