/*
 * Web request factory whose Create wraps each Uri in a MemStreamWebRequest, which only stores the
 * Uri.
 */
using System;
using System.Net;

namespace brasanix
{
    class MemStreamWebRequest : WebRequest
    {
        private Uri uri;

        public MemStreamWebRequest(Uri uri)
        {
            this.uri = uri;
        }
    }

    class MemStreamWebRequestCreator : IWebRequestCreate
    {
        public WebRequest Create(Uri uri)
        {
            return new MemStreamWebRequest(uri);
        }
    }
}
