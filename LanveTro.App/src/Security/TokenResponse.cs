/*
 * Result of LoginService.LoginAsync; AuthenticationService reads ValidLogin, Token, ValidUntil and
 * Claims, and an ErrorMessage that may carry an "SCMOD|" setting.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LanveTro.App.Security
{
    public class TokenResponse
    {
        public bool ValidLogin { get; set; }
        public string DebtorNumber { get; set; }
        public string SequenceNumber { get; set; }
        public string ErrorMessage { get; set; }
        public DateTime ValidUntil { get; set; }
        public string Token { get; set; }
        public List<string> Claims { get; set; }
    }
}
