using FixedPointy;

namespace LansaLix.Ares.SharedSOs {
}
