/*
 * Shapes the JSON replies of the token call and the meter-OCR call so RestSharp can deserialize
 * them. Property names copy the snake_case field names of those replies.
 */
namespace Zalvotia.Ics.MeterReader.Baidubce.Dtos
{
    public class BaidubceTokenResultDto
    {
        public string refresh_token { get; set; }
        public int expires_in { get; set; }
        public string session_key { get; set; }
        /// <summary>
        /// This is the only token field GetAccessTokenAsync reads; when the field is absent it
        /// stays null and is returned as is.
        /// </summary>
        public string access_token { get; set; }
        public string scope { get; set; }
        public string session_secret { get; set; }
    }

    public class BaidubceWordResultDto
    {
        /// <summary>
        /// BaidubceService reads only the words of element 0; the location and the count fields are
        /// not used there.
        /// </summary>
        public BaidubceWordsResult[] words_result { get; set; }
        public int words_result_num { get; set; }
        public long log_id { get; set; }


        public class BaidubceWordsResult
        {
            public BaidubceLocation location { get; set; }
            public string words { get; set; }
        }
        public class BaidubceLocation
        {
            /*
                left	number	识别出的文字块在原图坐标系下的位置信息
                height	number	识别出的文字块在原图坐标系下的位置信息
                width	number	识别出的文字块在原图坐标系下的位置信息
                top	number	识别出的文字块在原图坐标系下的位置信息
             */
            public int left { get; set; }
            public int height { get; set; }
            public int width { get; set; }
            public int top { get; set; }
        }
    }
}
