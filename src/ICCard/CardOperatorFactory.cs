/*
 * Builds the card operator for a device type code. Each code from "1" to "7" gets a new instance,
 * whose constructor loads that device's library, and any other code throws ArgumentException.
 */
using LocalService.Service.ICCard.HCE300;
using LocalService.Service.ICCard.MHICFunc;
using LocalService.Service.ICCard.MTICFunc;
using LocalService.Service.ICCard.YLE280;
using System;

namespace LocalService.Service.ICCard
{
    public class CardOperatorFactory
    {
        public static BaseCardOperator Create(string type)
        {
            switch(type)
            {
                // Codes "1" and "4" share one operator class.
                case "1":
                case "4":
                    return new MT_Operator();

                case "2":
                    return new MH_Operator ();
                case "3":
                    return new MH_RDEB_Operator();
                case "5":
                    return new YLE280_M1_Operator();
                case "6":
                    return new MH_RF_U010_Operator();
                case "7":
                    return new HCE300_Operator();
                default:
                    throw new ArgumentException();
            }
        }
    }
}
