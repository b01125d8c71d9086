/*
 * Backend reply holding the list of VPN server countries it returned.
 */
using Backend.UserApi.Responses;
using System.Collections.Generic;
using Hydra.Sdk.Backend.Misc;
using Newtonsoft.Json;

namespace Hydra.Sdk.Backend.Response
{
    public class GetCountriesResponse : BaseResponse
    {
        public List<VpnServerCountry> VpnCountries { get; set; }
    }
}
