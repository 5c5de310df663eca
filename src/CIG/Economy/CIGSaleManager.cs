using System;
using IXBERO.Core;

namespace CIG.Economy
{
    /// <summary>
    /// A sale of the shop, on from its start to its end (UTC).
    /// </summary>
    public class Sale
    {
        public DateTime Start;
        public DateTime End;

        public bool HasSale
        {
            get { return DateTime.UtcNow >= Start && DateTime.UtcNow < End; }
        }
    }

    public sealed class CIGSaleManager : SingletonMonobehaviour<CIGSaleManager>
    {
        public Sale CurrentSale { get; set; } = new Sale();
    }
}
