/// <summary>
/// メモリ上・セーブ上で値をそのまま持たないための int。
/// seed から作った鍵で XOR した値（encvalue）だけを保持する。
/// 同じ seed で作った XorInt に encvalue を入れれば元の値に戻る。
/// </summary>
public class XorInt {
	private readonly int seed;
	private readonly int key;
	private int _encvalue;

	public XorInt(int seed, int value) {
		this.seed = seed;
		// 奇数の掛け算は 0 以外を 0 に写さないので、seed が 0 でなければ鍵も 0 にならない
		this.key = unchecked(seed * (int)0x9E3779B1);
		intvalue = value;
	}

	public int intvalue {
		get { return _encvalue ^ key; }
		set { _encvalue = value ^ key; }
	}

	public int encvalue {
		get { return _encvalue; }
		set { _encvalue = value; }
	}

	public static XorInt operator +(XorInt a, int b) {
		return new XorInt(a.seed, a.intvalue + b);
	}
}
