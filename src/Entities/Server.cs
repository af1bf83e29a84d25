/*
 * Server entity holding only an id and a URL.
 */
using System;


namespace RalreRix.Entities
{
    public class Server
    {
        public Guid ServerId { get; set; }
        public string Url { get; set; }
    }
}
