/*
 * Queries a remote address search service over HTTP and turns its XML reply into a DataSet.
 * GetAddress fills the URL template with the page, the page size, the escaped keyword and the key,
 * then lets DataSet.ReadXml infer tables from the XML shape. GetAddressSearchResearch asks for one
 * large page and maps each result row to an AddressItem holding a road address and a zip code.
 */
using System;
using System.Data;
using System.Net;
using System.Xml;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace DravaRen.Helpers
{
    public class AddressItem
    {
        public AddressItem() { }
        public AddressItem(string address, string zip)
        {
            this.Address = address;
            this.ZipCode = zip;
        }

        public string Address { get; set; }
        public string ZipCode { get; set; }
    }

    public static class AddressToolkit
    {
        private static string _confirmKey = "YOUR_JUSO_CONFIRM_KEY";

        // {0}=currentPage, {1}=countPerPage, {2}=keyword, {3}=confmKey
        public static String AddressSearchBase = "http://www.juso.go.kr/addrlink/addrLinkApi.do?currentPage={0}&countPerPage={1}&keyword={2}&confmKey={3}";

        /// <summary>
        /// 주소조회
        /// </summary>
        public static async Task<System.Data.DataSet> GetAddress(string keyword, int currentPage, int countPerPage)
        {

            // The keyword is escaped, so spaces, '&' or '=' in it stay part of the keyword.
            var requestUrl = string.Format(AddressSearchBase, currentPage, countPerPage, Uri.EscapeDataString(keyword), _confirmKey);


            using WebClient cw = new WebClient();
            using var ins = new XmlTextReader(await cw.OpenReadTaskAsync(requestUrl));
            // With Ignore, any DOCTYPE in the reply is skipped rather than parsed, so entities it
            // declares are not expanded.
            ins.DtdProcessing = DtdProcessing.Ignore;

            var d = new DataSet();
            // ReadXml infers a schema: each repeated element that has child elements becomes a
            // table, and tables are numbered in order of first appearance.
            d.ReadXml(ins);
            return d;
  
        }

        public static async Task<List<AddressItem>> GetAddressSearchResearch(string addressKeyword)
        {
            var result = new List<AddressItem>();
            var addressList = await GetAddress(addressKeyword, 0, 1000);
            // Table 1 holds the result rows; an error reply, or one with no hits, has none.
            if (addressList.Tables.Count < 2)
                return result;
            foreach (DataRow d0 in addressList.Tables[1].Select())
            {
                // Both columns must be present and hold strings; a DBNull value makes the cast
                // throw InvalidCastException.
                result.Add(new AddressItem((string)d0["roadAddr"], (string)d0["zipNo"]));
            }
            return result;

        }


    }
}
