/*
 * Settings for card requests, which CheckRequest validates and the controller copies onto the
 * operator. Only WriteCardRequest adds data: the three strings for a sector's blocks.
 */
namespace LocalService.Service.Models.Card
{
    public class BaseCardRequest
    {
        public string DeviceType { get; set; }

        public bool IsBeep { get; set; }

        public string CardPassword { get; set; }

        public string Port { get; set; }

        /// <summary>
        /// Must be 1 to 15 to pass CheckRequest.
        /// </summary>
        public int CardArea { get; set; }
    }

    public class ClearCardRequest : BaseCardRequest
    {

    }

    public class ReadCardRequest : BaseCardRequest
    {

    }


    public class ResetPasswordRequest : BaseCardRequest
    {

    }

    public class ResumeCardRequest : BaseCardRequest
    {

    }

    public class WriteCardRequest : BaseCardRequest
    {
        public string CardStr1 { get; set; }
        public string CardStr2 { get; set; }
        public string CardStr3 { get; set; }
    }
}
