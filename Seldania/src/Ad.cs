/*
 * A view that carries an ad unit id and the page size.
 */
using System;
using Xamarin.Forms;

namespace Seldania
{
    public class Ad : View
    {
        public String AdUnitId { get; set; }

        public Size PageSize { get; set; }
    }
}
