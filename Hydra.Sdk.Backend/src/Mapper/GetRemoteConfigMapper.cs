/*
 * Extracts support emails, torrent route IPs and two file hashes from a remote config body, and
 * keeps the whole body as PatchData. The emails are required. The IP and bypass-hash sections are
 * optional: a missing level is caught as a null reference and leaves an empty list or an unset
 * hash.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Backend.UserApi.Responses;

namespace Hydra.Sdk.Backend.Mapper
{
    class GetRemoteConfigMapper : BaseResponseMapper<RemoteConfigResponse>
    {
        internal override RemoteConfigResponse FromResponse(string data)
        {
            JObject json = JObject.Parse(data);

            // Unlike the sections below, a missing "application" or "support" key throws out of
            // the mapper.
            var supportEmailsTokens = json["application"]["support"];

            var supportEmails = new List<string>();
            foreach (var email in supportEmailsTokens.AsJEnumerable())
            {
                supportEmails.Add(email.Value<string>());
            }

            var ipAddresses = new List<string>();
            try
            {
                // Each nested indexer returns null for a missing key, and the next index then
                // throws NullReferenceException. The empty catch absorbs it, and any IPs gathered
                // before the failure stay in the list.
                var sections = json["sd"]["sd"]["routes"]["torrent"]["sections"];
                foreach (var section in sections)
                {
                    foreach (var server in section["servers"])
                    {
                        foreach (var ip in server)
                        {
                            foreach (var ipDescription in ip)
                            {
                                var innerIP = ipDescription.First;
                                ipAddresses.Add(innerIP.Value<string>());
                            }
                        }
                    }
                }
            }
            catch (NullReferenceException)
            {
            }

            var configRes = new RemoteConfigResponse
            {
                SupportEmails = supportEmails,
                IpAddresses = ipAddresses,
                PatchData = data
            };

            // Missing "files" or "cnl" leaves ClientNetworksListHash unset.
            configRes.ClientNetworksListHash = (string)json["files"]?["cnl"];

            try
            {
                // This is read inside a try because indexing a missing "files" object throws. A
                // missing "bpl" alone just leaves ByPassHash null.
                var files = json["files"];
                configRes.ByPassHash = (string)files["bpl"];
            }
            catch (NullReferenceException)
            {
            }

            return configRes;
        }
    }
}
