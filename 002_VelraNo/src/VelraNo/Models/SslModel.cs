/*
 * Carries the fields of one certificate record: identity, key algorithm, issuing dates, file paths
 * and status. ToString renders them as grouped, indented text. Apart from what ObservableObject
 * provides, none of these properties raises a change notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Text.Json.Serialization;

namespace VelraNo.Models;
public class SslModel : ObservableObject
{
    public long Id { get; set; }

    public string AlgorithmType { get; set; } = string.Empty;

    /// <summary>
    /// Joins the two strings with a space, for example "RSA" and "2048" give "RSA 2048". When both
    /// are empty, the result is a single space.
    /// </summary>
    public string AlgorithmString => AlgorithmType + " " + KeyLength;

    public string CommonName { get; set; } = string.Empty;

    public string SerialNumber { get; set; } = string.Empty;

    public string Issuer { get; set; } = string.Empty;

    public string CertKeyFile { get; set; } = string.Empty;

    public string KeyLength { get; set; } = string.Empty;

    public string CertFile { get; set; } = string.Empty;

    public DateTime IssuedAt { get; set; }

    public DateTime ExpiresAt { get; set; }

    public string UsagePurpose { get; set; } = string.Empty;

    public string San { get; set; } = string.Empty;

    public string HostIDs { get; set; } = string.Empty;

    public string RequestMethod { get; set; } = string.Empty;

    public string ManagedBy { get; set; } = string.Empty;

    public string CertStatus { get; set; } = string.Empty;

    public string Password { get; set; } = string.Empty;

    /// <summary>
    /// The System.Text.Json attribute leaves this flag out of serialized output, so its value is
    /// not written to JSON.
    /// </summary>
    [JsonIgnore]
    public bool CanDelete
    {
        get; 
        set;
    } = false;

    public override string ToString()
    {
        // The text covers the identity, key, issuing and file fields, but leaves out Password and
        // CanDelete. Dates use the current culture's default DateTime format.
        return $@"
Identity
  ID: {Id}
  Host IDs: {HostIDs}
  Common Name: {CommonName}
  Subject Alternative Name: {San}
  Serial Numbe: {SerialNumber}
  Usage Purpose: {UsagePurpose}
Key
  Algorithm: {AlgorithmType}
  Key Length: {KeyLength}
Issuing
  Issuer: {Issuer}
  Issued At: {IssuedAt}
  Expires At: {ExpiresAt}
  Request Method: {RequestMethod}
  Managed By: {ManagedBy}
  Certificate Status: {CertStatus}
Certificate File
  Certificate: {CertFile}
  Key: {CertKeyFile}";
    }
}
