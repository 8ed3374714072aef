/*
 * Draws a phone-style interface procedurally and holds small pure game rules for payments, a
 * 24-hour clock, a once-per-day morning trigger, slot capacity, screen fitting, icon lookup and
 * hover scaling. Shapes are evaluated one point at a time: a kind string and a coordinate centred
 * on the shape select a shading branch, and named glyphs fall through to a coverage mask. Every
 * rule is a static function of its arguments except the morning gate, which keeps per-day memory
 * between calls and has to be fed on every tick.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FourHire.Core
{
    public static class PhoneRaster
    {
        public readonly record struct Pixel(float R, float G, float B, float A);
        private static readonly Pixel Ink=Hex(0x04100F), Mint=Hex(0xB4E8C4), Lime=Hex(0xC9FF65), Peach=Hex(0xFFBE7D);
        /// <summary>
        /// Unpacks a 0xRRGGBB integer into opaque 0..1 channels, so 0xFF8000 becomes (1, 0.502, 0,
        /// 1).
        /// </summary>
        private static Pixel Hex(int c)=>new((c>>16&255)/255f,(c>>8&255)/255f,(c&255)/255f,1);
        private static float Clamp(float x)=>Math.Clamp(x,0,1);
        /// <summary>
        /// Linear blend with t clamped to 0..1; the result is always opaque, so callers set alpha
        /// afterwards.
        /// </summary>
        private static Pixel Mix(Pixel a,Pixel b,float t){t=Clamp(t);return new(a.R+(b.R-a.R)*t,a.G+(b.G-a.G)*t,a.B+(b.B-a.B)*t,1);}
        private static Pixel Alpha(Pixel c,float a)=>c with{A=Clamp(a)};
        /// <summary>
        /// Anti-aliased step where positive distance means inside: 0 at or below -smoothing/2, 1 at
        /// or above +smoothing/2, and 0.5 exactly on the boundary.
        /// </summary>
        private static float Edge(float distance,float smoothing=.008f)=>Clamp(distance/smoothing+.5f);
        private static float Length(float x,float y)=>MathF.Sqrt(x*x+y*y);
        private static float Line(float x,float y,float ax,float ay,float bx,float by,float width=.07f)
        {
            // Projects the point onto segment a→b with t clamped, which gives round end caps; the
            // Max guard turns a zero-length segment into distance to point a.
            var dx=bx-ax;var dy=by-ay;float t=Clamp(((x-ax)*dx+(y-ay)*dy)/Math.Max(.00001f,dx*dx+dy*dy));
            // Width acts as a half-thickness, because coverage is full wherever the point lies
            // closer than width to the segment.
            return Edge(width-Length(x-ax-t*dx,y-ay-t*dy));
        }
        /// <summary>
        /// Even-odd ray cast that toggles for each edge crossing a rightward ray. The strict Y
        /// comparison skips horizontal edges, so the division never sees a zero denominator.
        /// </summary>
        private static bool Poly(float x,float y,params (float X,float Y)[] p)
        {var inside=false;for(int i=0,j=p.Length-1;i<p.Length;j=i++)if(p[i].Y>y!=p[j].Y>y&&x<(p[j].X-p[i].X)*(y-p[i].Y)/(p[j].Y-p[i].Y)+p[i].X)inside=!inside;return inside;}
        /// <summary>
        /// Bounds are inclusive and given as left, bottom, right, top.
        /// </summary>
        private static bool Rect(float x,float y,float l,float b,float r,float t)=>x>=l&&x<=r&&y>=b&&y<=t;

        /// <summary>
        /// Coordinates run roughly -1..1 with y pointing up; kinds not matched here go to Icon, so
        /// an unknown kind yields fully transparent white.
        /// </summary>
        public static Pixel Sample(string kind,float x,float y)
        {
            float distance=Length(x,y);
            if(kind=="backdrop"){
                // Soft Gaussian glow centred at (-0.1, 0.05) plus faint diagonal stripes, both
                // feeding one dark-to-green blend.
                float glow=MathF.Exp(-((x+.1f)*(x+.1f)*2+(y-.05f)*(y-.05f)*3));
                float scan=(MathF.Sin((x*.8f+y)*9)+1)*.5f;
                return Mix(Hex(0x020B0C),Hex(0x12362C),glow*.38f+scan*.035f);
            }
            if(kind.StartsWith("orb-"))
            {
                // The accent comes from the name suffix and defaults to mint; ring is the distance
                // from radius .89, which the halo and rim both use.
                var accent=kind.EndsWith("peach")?Peach:kind.EndsWith("lime")?Lime:Mint;float ring=MathF.Abs(distance-.89f);float glow=MathF.Exp(-MathF.Pow(ring/.065f,2));
                // Beyond the body only a translucent halo remains, reaching alpha .28 nearest the
                // ring.
                if(distance>.916f)return Alpha(accent,glow*.28f);
                // The base darkens toward the bottom and brightens outward with distance cubed,
                // gets an accent tint around radius .855, then turns fully to accent within the
                // ±.025 rim.
                float shade=Clamp((y+1)*.13f+MathF.Pow(distance,3)*.17f),rim=Edge(.025f-ring);var p=Mix(Mix(Mix(Ink,Hex(0x315D47),shade),accent,MathF.Exp(-MathF.Pow((distance-.855f)/.04f,2))*.26f),accent,rim);return p with{A=1};
            }
            if(kind.StartsWith("nav"))
            {int slot=kind[3]-'0';bool active=kind.EndsWith("active");float u=(x+1)/2,v=(1-y)/2;float curve=2*u-1,top=.025f+.48f*curve*curve,bottom=.735f+.29f*curve*curve;float depth=Clamp((v-top)/(bottom-top));
                // Four quarter-width tabs whose inner borders slant by .035×depth; the distance to
                // the nearest border is scaled into layout units on each axis.
                float left=slot switch{0=>.006f,1=>.25f+.035f*depth,2=>.503f,_=>.75f-.035f*depth};float right=slot switch{0=>.247f+.035f*depth,1=>.497f,2=>.747f-.035f*depth,_=>.994f};float distanceToTab=Math.Min(Math.Min((u-left)*PhoneLayout.Width,(right-u)*PhoneLayout.Width),Math.Min((v-top)*PhoneLayout.NavigationHeight,(bottom-v)*PhoneLayout.NavigationHeight));
                // Fill lightens toward the top, an accent glow falls off over about 8 units, a
                // stroke covers the last 2.3, and alpha fades to zero one unit outside the edge.
                var edgeColor=active?Lime:Mint;return Alpha(Mix(Mix(Mix(Ink,active?Hex(0x436A23):Hex(0x2F6654),.2f+.45f*(1-depth)),edgeColor,MathF.Exp(-MathF.Pow(distanceToTab/8,2))*.3f),edgeColor,Clamp((2.3f-distanceToTab)/1.2f)),Clamp(distanceToTab+1));}
            // Rounded square whose core has half-size .5 and whose corner radius is .49; points
            // where d < .017 blend toward the border colour.
            if(kind=="pill"||kind=="action")
            {float qx=Math.Max(MathF.Abs(x)-.5f,0),qy=Math.Max(MathF.Abs(y)-.5f,0);float d=.49f-Length(qx,qy);return Alpha(Mix(kind=="action"?Mix(Lime,Hex(0xE9FFAF),(y+1)*.32f):Mix(Ink,Hex(0x1A362C),(y+1)*.08f),kind=="action"?Hex(0xF0FFBD):Hex(0x6C9F8C),Clamp((.017f-d)/.01f)),Edge(d));}
            if(kind=="ring")return Alpha(Hex(0xFFFFFF),Edge(.024f-MathF.Abs(distance-.94f)));
            // d is positive only between radii .7 and .95, and brightness rises toward the middle
            // of that band.
            if(kind=="donut"){float d=Math.Min(.95f-distance,distance-.7f);return Alpha(Mix(Hex(0x7DA38D),Hex(0xFFFFFF),Clamp(d/.06f)*.5f+.35f),Edge(d));}
            if(kind=="glow")return Alpha(Hex(0xFFFFFF),MathF.Exp(-MathF.Pow((distance-.78f)/.1f,2))*.8f);
            if(kind=="disc")return Alpha(Hex(0xFFFFFF),Edge(.99f-distance));
            // Highlight centred at (-.35, .4), with the rim lightened through distance to the
            // fifth power.
            if(kind=="planet"){float m=MathF.Exp(-((x+.35f)*(x+.35f)+(y-.4f)*(y-.4f))*3);return Alpha(Mix(Hex(0x507C62),Hex(0xE6FFC5),m*.8f+MathF.Pow(Clamp(distance),5)*.35f),Edge(.94f-distance));}
            return Alpha(Hex(0xFFFFFF),Icon(kind,x,y));
        }
        /// <summary>
        /// Returns coverage from 0 to 1: polygon and rectangle glyphs are hard-edged, while the
        /// line- and ellipse-based ones are anti-aliased.
        /// </summary>
        private static float Icon(string kind,float x,float y)
        {
            bool filled=false;
            switch(kind)
            {
            case "factory":filled=Poly(x,y,(-.8f,-.7f),(-.8f,.12f),(-.32f,.42f),(-.32f,.1f),(.12f,.4f),(.12f,.1f),(.28f,.1f),(.34f,.85f),(.58f,.85f),(.69f,-.7f))&&!Rect(x,y,-.53f,-.43f,-.3f,-.18f)&&!Rect(x,y,-.03f,-.43f,.22f,-.18f);break;
            case "house":case "home":filled=Poly(x,y,(-.87f,.05f),(0,.85f),(.87f,.05f),(.62f,.05f),(.62f,-.72f),(-.62f,-.72f),(-.62f,.05f));filled&=!Rect(x,y,-.14f,-.74f,.14f,-.13f);break;
            // Hollows out the doorway and loft window, then adds a central bar back across the
            // doorway.
            case "barn":filled=Poly(x,y,(-.7f,-.74f),(-.7f,.16f),(-.33f,.77f),(.33f,.77f),(.7f,.16f),(.7f,-.74f));filled&=!Rect(x,y,-.43f,-.76f,.43f,.1f)&&!Rect(x,y,-.18f,.3f,.18f,.57f);filled|=Rect(x,y,-.07f,-.7f,.07f,.1f);break;
            case "rv":filled=Rect(x,y,-.86f,-.4f,.4f,.48f)||Rect(x,y,.4f,-.4f,.8f,.12f)||Length(x+.5f,y+.48f)<.18f||Length(x-.5f,y+.48f)<.18f;filled&=!Rect(x,y,-.65f,-.02f,-.12f,.29f)&&!Rect(x,y,.48f,-.02f,.72f,.07f);break;
            case "leaf":
                // Two ellipses in coordinates rotated by the 0.8/0.6 pair, one on each side of a
                // stem line. Each Edge term is positive inside its ellipse, whose semi-axes are
                // √.12 and √.28 or √.3.
                float a=(x+.32f)*.8f+(y-.15f)*.6f,b=-(x+.32f)*.6f+(y-.15f)*.8f,c=(x-.32f)*.8f-(y-.37f)*.6f,d=(x-.32f)*.6f+(y-.37f)*.8f;
                return MathF.Max(Math.Max(Edge(1-a*a/.12f-b*b/.28f),Edge(1-c*c/.12f-d*d/.3f)),Line(x,y,0,-.65f,0,.15f,.045f));
            // Points outside the hexagon return 0 early; inside, three thin lines are subtracted
            // to draw cube edges.
            case "box":filled=Poly(x,y,(-.75f,.32f),(0,.78f),(.75f,.32f),(.75f,-.43f),(0,-.85f),(-.75f,-.43f));if(!filled)return 0;return 1-Math.Max(Line(x,y,-.75f,.32f,0,-.1f,.035f),Math.Max(Line(x,y,0,-.1f,.75f,.32f,.035f),Line(x,y,0,-.1f,0,-.85f,.035f)));
            case "flask":filled=Poly(x,y,(-.34f,.8f),(.34f,.8f),(.34f,.65f),(.2f,.65f),(.2f,.17f),(.72f,-.65f),(.62f,-.78f),(-.62f,-.78f),(-.72f,-.65f),(-.2f,.17f),(-.2f,.65f),(-.34f,.65f));filled&=!Poly(x,y,(-.1f,.62f),(.1f,.62f),(.1f,.13f),(.38f,-.32f),(-.38f,-.32f),(-.1f,.13f));break;
            case "broom":return Math.Max(Line(x,y,.5f,.85f,-.15f,-.15f,.075f),Poly(x,y,(-.38f,-.13f),(.05f,-.36f),(.03f,-.8f),(-.72f,-.61f))?1:0);
            case "person":filled=Length(x,y-.43f)<.28f||(y<-.03f&&y>-.74f&&MathF.Abs(x)<.53f*MathF.Sqrt(Clamp(1-MathF.Pow((y+.55f)/.55f,2))));return Math.Max(filled?1:0,Math.Max(Line(x,y,.58f,.1f,.96f,.1f,.05f),Line(x,y,.77f,-.1f,.77f,.3f,.05f)));
            // Rectangle capped by two flat ellipses, with two horizontal bands carved out
            // everywhere except inside a central ellipse.
            case "bank":filled=Rect(x,y,-.55f,-.52f,.55f,.46f)||x*x/.31f+(y-.46f)*(y-.46f)/.065f<1||x*x/.31f+(y+.52f)*(y+.52f)/.065f<1;if(filled&&(MathF.Abs(y-.04f)<.07f||MathF.Abs(y+.27f)<.07f)&&x*x/.31f+y*y/.05f>1)filled=false;break;
            case "rules":case "locker":filled=Rect(x,y,-.58f,-.78f,.58f,.78f)&&!Rect(x,y,-.42f,-.6f,.42f,.6f);filled|=Rect(x,y,-.25f,.26f,.25f,.36f)||Rect(x,y,-.25f,0,.25f,.1f)||Rect(x,y,-.25f,-.26f,.25f,-.16f);break;
            case "bed":filled=Rect(x,y,-.8f,-.7f,-.65f,.6f)||Rect(x,y,-.72f,-.4f,.8f,-.18f)||Rect(x,y,.65f,-.7f,.8f,-.3f)||Rect(x,y,-.1f,-.08f,.8f,.3f)||Length(x+.37f,y-.13f)<.2f;break;
            case "clock":return Math.Max(Edge(.065f-MathF.Abs(Length(x,y)-.72f)),Math.Max(Line(x,y,0,0,0,.45f,.045f),Line(x,y,0,0,.34f,-.2f,.045f)));
            case "move":return Math.Max(Math.Max(Line(x,y,-.7f,.30f,.65f,.30f,.07f),Line(x,y,.7f,-.30f,-.65f,-.30f,.07f)),Math.Max(Poly(x,y,(.75f,.3f),(.3f,.7f),(.3f,-.1f))?1:0,Poly(x,y,(-.75f,-.3f),(-.3f,.1f),(-.3f,-.7f))?1:0));
            }
            return filled?1:0;
        }
    }
    public static class PaymentPolicy
    {
        public static bool TrySource(string? value, out PaymentSource source)
        {
            // On failure the source stays Bank, so callers must check the return value. Input is
            // trimmed and case-insensitive, so " cash " gives Cash.
            source = PaymentSource.Bank;
            string text = value?.Trim() ?? "";
            if (string.Equals(text, "Cash", StringComparison.OrdinalIgnoreCase)) { source = PaymentSource.Cash; return true; }
            return string.Equals(text, "Bank", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Rejects NaN, infinities and negatives; zero is allowed.
        /// </summary>
        public static bool ValidAmount(float amount) => float.IsFinite(amount) && amount >= 0;
        public static bool CanAfford(float balance, float cost) => ValidAmount(balance) && ValidAmount(cost) && cost <= balance;

        /// <summary>
        /// Sums in double to limit rounding. Owners and resigned staff are skipped even if their
        /// wage is invalid, any counted invalid wage throws, and an empty list returns 0.
        /// </summary>
        public static float Due(IEnumerable<(float Wage, bool IsOwner, bool Resigned)> employees)
        {
            double total = 0;
            foreach (var employee in employees)
                if (!employee.IsOwner && !employee.Resigned)
                {
                    if (!ValidAmount(employee.Wage)) throw new InvalidOperationException(L.T("error.wage.invalid"));
                    total += employee.Wage;
                }
            if (total > float.MaxValue) throw new InvalidOperationException(L.T("error.wage.total"));
            return (float)total;
        }
    }
    public static class ClockPolicy
    {
        /// <summary>
        /// Times are HHMM integers: 2359 is valid, while 2360, 1275 and 2400 are not.
        /// </summary>
        public static bool Valid(int time) => time >= 0 && time < 2400 && time % 100 < 60;
        /// <summary>
        /// 1330 gives 13×60+30 = 810.
        /// </summary>
        public static int Minutes(int time) => time / 100 * 60 + time % 100;
        public static int Next(int time)
        {
            if (!Valid(time)) throw new ArgumentOutOfRangeException(nameof(time));
            // Wraps at midnight, so 2359 goes to 1440 % 1440 = 0; 959 gives 600 minutes and
            // returns 1000.
            int total = (Minutes(time) + 1) % 1440;
            return total / 60 * 100 + total % 60;
        }
        public static bool ExtendedNight(int time, int wake)
            => Valid(time) && Valid(wake) && wake > 400 && time >= 400 && time < wake;
    }

    public sealed class MorningGate
    {
        /// <summary>
        /// A value of -1 means no day or time has been seen yet.
        /// </summary>
        private int handledDay = -1, armedDay = -1, lastTime = -1;
        public void Reset() => handledDay = armedDay = lastTime = -1;
        /// <summary>
        /// Marks the day as handled so dawn on that day cannot fire again.
        /// </summary>
        public void Slept(int day) { handledDay = day; armedDay = -1; }

        public bool Observe(int day, int time, int wake, bool sleeping)
        {
            // Time is still tracked while sleeping, so waking after wake time does not count as
            // crossing dawn.
            if (sleeping) { lastTime = time; return false; }
            if (time < wake) armedDay = day;
            // A crossing needs a previous sample before wake and the current sample at or after
            // it. The first call after Reset never crosses. With wake 700, Observe(3, 659) arms
            // day 3, Observe(3, 700) returns true, and later calls that day return false.
            bool crossedDawn = lastTime >= 0 && lastTime < wake && time >= wake;
            lastTime = time;
            if (armedDay != day || handledDay == day || !crossedDawn) return false;
            handledDay = day;
            return true;
        }
    }

    public static class CapacityPolicy
    {
        /// <summary>
        /// Negative counts act as zero, and long arithmetic avoids overflow; capacity 10 with count
        /// 12 gives 0.
        /// </summary>
        public static int Free(int capacity, int count) => (int)Math.Clamp((long)capacity - Math.Max(0, count), 0, int.MaxValue);
        public static bool TransferAllowed(
            string? from, string? to, int selected, int capacity, int count)
            => from != to && selected > 0 && selected <= Free(capacity, count);
    }

    public static class ViewportPolicy
    {
        public static (float Scale, bool Landscape) Fit(float width, float height)
        {
            // Invalid or non-positive sizes give scale 0.
            if (!float.IsFinite(width) || !float.IsFinite(height) || width <= 0 || height <= 0)
                return (0, false);
            bool landscape = width > height;
            // In landscape the phone is treated as rotated, so its width is fitted to the screen
            // height.
            float scale = landscape ? Math.Min(height / PhoneLayout.Width, width / PhoneLayout.Height)
                                    : Math.Min(width / PhoneLayout.Width, height / PhoneLayout.Height);
            return (scale, landscape);
        }
    }

    public static class PropertyIconPolicy
    {
        /// <summary>
        /// The code is tried before the name, with a generic fallback.
        /// </summary>
        public static string For(string? code, string? name)
            => Resolve(code) ?? Resolve(name) ?? "property";

        static string? Resolve(string? value)
        {
            // Keeps only letters and digits in lower case, so "Old Barn #2" becomes "oldbarn2" and
            // matches barn.
            string key = new string((value ?? "").Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray());
            // The first match wins, so "storagewarehouse" resolves to warehouse. Short keys such
            // as "rv" need exact equality, so "driver" does not match.
            if (key.Contains("warehouse") || key == "docks") return "warehouse";
            if (key.Contains("sweatshop")) return "sweatshop";
            if (key.Contains("storage")) return "storage";
            if (key.Contains("sewer")) return "sewer";
            if (key.Contains("manor")) return "manor";
            if (key.Contains("motel")) return "motel";
            if (key.Contains("barn")) return "barn";
            if (key is "rv" or "motorhome" || key == "recreationalvehicle") return "rv";
            if (key.Contains("bungalow") || key is "house" or "home") return "house";
            return null;
        }
    }
    public static class RoundHoverPolicy
    {
        public const float MaximumScale = 1.06f;

        const float ResponseSeconds = .040f;

        public static bool AppliesTo(string shape) => shape.StartsWith("orb-", StringComparison.Ordinal);

        // Exponential smoothing is framerate independent and can reverse cleanly
        // when the mouse leaves halfway through either direction.
        public static float Next(float current, bool hovered, float unscaledDeltaTime)
        {
            // NaN or infinite input restarts at rest scale 1.
            if (!float.IsFinite(current)) current = 1;
            current = Math.Clamp(current, 1, MaximumScale);
            // A zero, negative or non-finite step returns the clamped value unchanged.
            if (!float.IsFinite(unscaledDeltaTime) || unscaledDeltaTime <= 0) return current;

            float target = hovered ? MaximumScale : 1;
            // Steps are capped at .1 s; at .016 s the blend is 1−e^(−0.4) ≈ .33, and the cap
            // limits a hitch to about .92.
            float blend = 1 - MathF.Exp(-Math.Min(unscaledDeltaTime, .1f) / ResponseSeconds);
            float next = current + (target - current) * blend;
            // Snaps onto the target once within .00005 so the value settles exactly.
            return Math.Abs(next - target) < .00005f ? target : next;
        }
    }

    /// <summary>
    /// Positional record with value equality, so entries with the same Id, Name and Daily compare
    /// equal.
    /// </summary>
    public sealed record WageChartEntry(string Id, string Name, double Daily);
}
