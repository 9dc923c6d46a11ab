/*
 * Converts and parses DateTime values using the zone in BatchEnv.Instance.BatchTimeZoneInfo.
 * ToBatchTime and FromBatchTime shift between UTC and that zone, and BatchTimeNow is ToBatchTime
 * applied to the current UTC time. The parse helpers read text with the invariant culture.
 */
using System;
using System.Globalization;

namespace Elysium.K2.Batch
{
  public class BatchDateUtil
  {
    /// <summary>
    /// 現在日時をバッチセッションで設定したタイムゾーンに変換した日時のDateTimeインスタンスを
    /// 返す
    /// </summary>
    /// <returns>バッチセッションで設定されたタイムゾーンでの現在日時
    /// </returns>
    public static DateTime BatchTimeNow
    {
      get
      {
        // 現在の日時のDateTimeのKindはUTC
        // ToBatchTimeでUTCからバッチセッションで設定したタイムゾーンを持つDateTimeに
        // 変換する処理を行うため、UTCを引数に渡して変換
        return BatchDateUtil.ToBatchTime(DateTime.UtcNow);
      }
    }

    public static DateTime FromBatchTime(DateTime datetime)
    {
      // Reads the input as a time in the batch zone and returns UTC; ConvertTimeToUtc throws if a
      // Utc or Local Kind disagrees with that zone.
      return TimeZoneInfo.ConvertTimeToUtc(datetime,
          BatchEnv.Instance.BatchTimeZoneInfo);
    }

    public static DateTime ToBatchTime(DateTime datetime)
    {
      return TimeZoneInfo.ConvertTimeFromUtc(datetime,
          BatchEnv.Instance.BatchTimeZoneInfo);
    }

    /// <summary>
    /// 指定されたフォーマットに従って指定された文字列を変換する
    /// </summary>
    /// <param name="str">文字列</param>
    /// <param name="format">フォーマット</param>
    /// <returns></returns>
    /// <exception cref="System.ArgumentNullException">str、または formatがnull
    /// の場合</exception>
    /// <exception cref="System.FormatException">str、または formatによるフォーマ
    /// ット違反があった場合</exception>
    public static DateTime ParseExactAs(string str, string format)
    {
      // RoundtripKind sets Kind from the text: a trailing Z gives Utc, an offset gives Local, and
      // neither gives Unspecified.
      return DateTime.ParseExact(str, format,
        CultureInfo.InvariantCulture,
        DateTimeStyles.RoundtripKind);
    }

    /// <summary>
    /// 第一引数がATSで定義されているタイムゾーン（UTC等）の文字列に該当する場合はそのタイムゾーンを返す。
    /// 該当しない場合はLocalを返す。
    /// </summary>
    /// <param name="tzStr">ATS指定のタイムゾーン文字列</param>
    /// <returns>ATS指定のタイムゾーン。該当しない場合はLocal</returns>
    public static TimeZoneInfo JudgeTimeZoneInfo(string tzStr)
    {
      if (!string.IsNullOrEmpty(tzStr))
      {
        // Only the exact, case-sensitive "UTC" matches; anything else, including null or empty,
        // ends up as Local.
        if ("UTC" == tzStr)
        {
          return TimeZoneInfo.Utc;
        }
      }

      return TimeZoneInfo.Local;
    }

    public static bool IsTimeZoneDefined(string str, string format)
    {
      try
      {
        var dateValue = BatchDateUtil.ParseExactAs(str, format);
        return DateTimeKind.Unspecified != dateValue.Kind;
      }
      catch (FormatException)
      {
        // Only FormatException is caught, so a null str or format still throws
        // ArgumentNullException.
        return false;
      }
    }

    public static DateTime ParseExactAsBatchTimeZone(string str, string format)
    {
      // Compares the zone's ToString() text with "UTC". Both branches return a UTC result and
      // differ only for text with no offset, which is taken as UTC or as machine-local time.
      if (BatchEnv.Instance.BatchTimeZoneInfo.ToString() == "UTC")
      {
        return DateTime.ParseExact(str, format,
          CultureInfo.InvariantCulture,
          (DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal));
      }
      else
      {
        return DateTime.ParseExact(str, format,
          CultureInfo.InvariantCulture,
          (DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeLocal));
      }
    }
  }
}
