namespace SimpleLibrary
{
    public class ExternalClass
    {
        /// <summary>
        /// Returns the same fixed Korean message on every call; reads no state.
        /// </summary>
        public string GetMessage()
        {
            return "외부 어셈블리의 클래스입니다.";
        }
    }
}
