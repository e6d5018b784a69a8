/*
 * The four filter types a FilterParameter can hold. The names are the filter-type strings that
 * LFilter's constructor takes.
 */
namespace DordaVia
{
    // ローパス・ハイパス・バンドパス・バンドストップ
    enum FilterType
    {
        low,
        high,
        bandpass,
        bandstop,
    }
}
