int DPFPInit(void){return 0;}
